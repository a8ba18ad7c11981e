/*
 * Draws a rocket exhaust as four overlapping flame cones below a base point. Render takes the
 * geometry and intensity from FlameData and derives one base color from the wall-clock time. For
 * each nozzle it builds a teardrop path with CreateFlamePath and fills it through
 * RenderSingleCone, using a radial gradient on one shared Screen-blended paint. Width, height and
 * tip sway of every cone wobble with sines of the same clock, offset per nozzle, so the flames
 * flicker without any stored animation state.
 */
using System;
using SkiaSharp;
using Most.CosmonauticsDay.Config;
using Most.CosmonauticsDay.Services.Core.DTO;
using Most.CosmonauticsDay.Services.Core.Interfaces;

namespace Most.CosmonauticsDay.Services.Rendering
{
    public class FlameRenderer : IFlameRenderer
    {
        /// <summary>
        /// Reused for every cone; only its Shader is swapped per draw. Screen blending lightens
        /// whatever lies underneath, so overlapping cones brighten each other instead of covering.
        /// </summary>
        private SKPaint _paint;
        private bool _disposed;
        private const float ConeWidthRatio = 0.65f;
        private readonly float[] _nozzlePhases = new float[] { 0, 2.1f, 4.2f, 1.5f };
        public FlameRenderer()
        {
            _paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                BlendMode = SKBlendMode.Screen
            };
        }

        public void Render(SKCanvas canvas, FlameData flame, AnimationConfig config)
        {
            // Drawing stops once Dispose has run, because the shared paint has been released.
            if (_disposed || canvas == null) return;

            // Seconds since midnight drive all motion and color; the value falls back to zero at
            // midnight, which causes one jump.
            float t = (float)DateTime.Now.TimeOfDay.TotalSeconds;
            // The factor 4 makes one full color cycle last about 1.57 seconds (2π/4).
            SKColor baseColor = GetCyclingColor(t * 4f);

            // Two full-size outer nozzles sit at ±8 on the base line. Two inner ones sit at ±3, 5
            // units lower, at 70% width and 70% alpha. PhaseIdx offsets each nozzle's sines so the
            // four don't flicker in step.
            var nozzles = new[]
            {
                (X: -8f, Y: 0f, W: 1.0f, A: 1.0f, PhaseIdx: 0),
                (X: 8f,  Y: 0f, W: 1.0f, A: 1.0f, PhaseIdx: 1),
                (X: -3f, Y: 5.0f, W: 0.7f, A: 0.7f, PhaseIdx: 2),
                (X: 3f,  Y: 5.0f, W: 0.7f, A: 0.7f, PhaseIdx: 3)
            };

            foreach (var nozzle in nozzles)
            {
                var localBase = new SKPoint(
                    flame.BasePosition.X + nozzle.X,
                    flame.BasePosition.Y + nozzle.Y
                );

                // Width varies between 0.88 and 1.12 of nominal and height between 0.92 and 1.08.
                // Example: an outer nozzle with BaseWidth 25 at wobble 1 gets 25 × 1.0 × 0.65 =
                // 16.25.
                float wobbleW = 1.0f + 0.12f * (float)Math.Sin(t * 11f + nozzle.PhaseIdx);
                float wobbleH = 1.0f + 0.08f * (float)Math.Sin(t * 8.5f + nozzle.PhaseIdx * 1.3f);
                float conceW = flame.BaseWidth * nozzle.W * ConeWidthRatio * wobbleW;
                float conceH = flame.Height * wobbleH;
                // Sideways shift of the tip, made of two summed sines, so it stays within ±3.2
                // units.
                float tipWobble = (float)(Math.Sin(t * 13f + nozzle.PhaseIdx) * 2.0
                                        + Math.Sin(t * 6.7f + nozzle.PhaseIdx * 2.5f) * 1.2f);

                // The edge gets 40% of the center alpha. A FlameIntensity of 0 makes both alphas 0
                // and the cone invisible. Example: an inner nozzle at intensity 0.5 gets 255 ×
                // 0.35 ≈ 89 at the center and 35 at the edge.
                SKColor centerColor = ApplyAlpha(baseColor, nozzle.A * flame.Intensity);
                SKColor edgeColor = ApplyAlpha(baseColor, nozzle.A * flame.Intensity * 0.4f);

                RenderSingleCone(canvas, localBase, conceW, conceH, centerColor, edgeColor, config, tipWobble);
            }
        }

        private static SKColor GetCyclingColor(float t)
        {
            // The sine is mapped into 0..1. s = 0 gives (0, 180, 255) and s = 1 gives (255, 100,
            // 20), with linear blends between them; the result is fully opaque.
            double s = (Math.Sin(t) + 1.0) / 2.0; 

            int r = (int)(0 + 255 * s);
            int g = (int)(180 + (-80) * s);
            int b = (int)(255 + (-235) * s);

            return new SKColor((byte)r, (byte)g, (byte)b);
        }

        private static SKColor ApplyAlpha(SKColor baseColor, float alphaScale)
        {
            // Scales the existing alpha and clamps it to 0..255, so a scale above 1 can't wrap
            // around the byte.
            byte alpha = (byte)Math.Max(0, Math.Min(255, baseColor.Alpha * alphaScale));
            return new SKColor(baseColor.Red, baseColor.Green, baseColor.Blue, alpha);
        }

        private void RenderSingleCone(SKCanvas canvas, SKPoint basePos, float width, float height,
                                      SKColor centerColor, SKColor edgeColor,
                                      AnimationConfig config, float wobbleX)
        {
            // The gradient is centered at the cone's base. Beyond the radius, Clamp keeps painting
            // the edge color, so a radius factor below 1 leaves most of the cone at the edge
            // color.
            using (var path = CreateFlamePath(basePos, width, height, wobbleX))
            using (var shader = SKShader.CreateRadialGradient(
                center: basePos,
                radius: width * config.FlameGradientRadius,
                colors: new[] { centerColor, edgeColor },
                colorPos: new[] { 0f, 1f },
                mode: SKShaderTileMode.Clamp))
            {
                // The shader and the path are both disposed when the using blocks end, right after
                // DrawPath.
                _paint.Shader = shader;
                canvas.DrawPath(path, _paint);
            }
        }

        private static SKPath CreateFlamePath(SKPoint basePos, float width, float height, float tipWobble)
        {
            // Y grows downward on the Skia canvas, so the tip at basePos.Y + height lies below the
            // base.
            var path = new SKPath();
            float halfWidth = width / 2f;
            float bottomCurveTrim = height * 0.05f;

            path.MoveTo(basePos.X, basePos.Y);

            // The shoulders sit 5% of the height below the base so the top edge isn't flat.
            path.LineTo(basePos.X - halfWidth, basePos.Y + bottomCurveTrim);

            // Left flank down to the tip. Its control points mirror those of the right flank
            // except for the tipWobble terms, which bend both flanks toward the displaced tip.
            path.CubicTo(
                basePos.X - halfWidth * 0.85f, basePos.Y + height * 0.35f,
                basePos.X - tipWobble * 0.6f, basePos.Y + height * 0.7f,
                basePos.X + tipWobble, basePos.Y + height
            );


            path.CubicTo(
                basePos.X + tipWobble * 0.6f, basePos.Y + height * 0.7F,
                basePos.X + halfWidth * 0.85f, basePos.Y + height * 0.35f,
                basePos.X + halfWidth, basePos.Y + bottomCurveTrim
            );

            path.LineTo(basePos.X, basePos.Y);
            path.Close();

            return path;
        }

        public void Dispose()
        {
            // Repeated calls do nothing.
            if (_disposed)
                return;

            _disposed = true;
            _paint?.Dispose();
        }
    }
}
