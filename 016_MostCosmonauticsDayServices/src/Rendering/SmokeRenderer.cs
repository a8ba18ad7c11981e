/*
 * Draws smoke particles as soft radial-gradient blobs. Render scales the canvas, draws each
 * particle in its own translated and rotated frame, and then restores the matrix it found. A
 * blob's opacity follows the particle's remaining life and density, and its highlight is shifted
 * by its light offset. It is drawn as an ellipse or, for rough particles, as a jittered
 * twelve-segment outline rebuilt on every draw.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using Most.CosmonauticsDay.Services.Core.DTO;
using Most.CosmonauticsDay.Services.Core.Interfaces;

namespace Most.CosmonauticsDay.Services.Rendering
{
    public class SmokeRenderer : ISmokeRenderer
    {
        private SKPaint _paint;
        private bool _disposed;
        /// <summary>
        /// Shared by all instances and used only for outline jitter.
        /// </summary>
        private static readonly Random _random = new Random();
        public SmokeRenderer()
        {
            _paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                BlendMode = SKBlendMode.SrcOver
            };
        }

        public void Render(SKCanvas canvas, IReadOnlyList<SmokeParticleData> particles, float dpiScale)
        {
            if (_disposed || canvas == null || particles == null) return;

            // Saved and restored around the loop so the caller's transform is unchanged
            // afterwards; each particle also wraps its own translate and rotate in Save/Restore.
            var savedMatrix = canvas.TotalMatrix;
            canvas.Scale(dpiScale);

            foreach (var p in particles)
                RenderParticle(canvas, p);

            canvas.SetMatrix(ref savedMatrix);
        }

        private void RenderParticle(SKCanvas canvas, SmokeParticleData p)
        {
            float opacityCoefficient = p.Life * p.Density;

            // Only the upper end is clamped. Example: Life 0.5 and Density 1.2 give 0.6, which
            // yields alphas of 153, 118, 67 and 20 for the four non-transparent stops.
            double clampedOpacity = opacityCoefficient > 1.0 ? 1.0 : opacityCoefficient;
            byte coreAlpha = (byte)(255.0 * clampedOpacity);
            byte midAlpha = (byte)(220.0 * clampedOpacity * 0.9f);
            byte outerAlpha = (byte)(160.0 * clampedOpacity * 0.7f);

            // A positive LightOffset moves the bright center right and up (negative Y is up), in
            // proportion to size.
            float offsetX = p.LightOffset * p.Size * 0.3f;
            float offsetY = -p.LightOffset * p.Size * 0.4f;

            var paintColors = new[]
            {
                new SKColor(250, 250, 250, coreAlpha),
                new SKColor(220, 225, 230, midAlpha),
                new SKColor(190, 200, 210, outerAlpha),
                new SKColor(220, 225, 230, (byte)(outerAlpha * 0.3f)),
                SKColors.Transparent
            };
            float[] colorStops = { 0f, 0.2f, 0.55f, 0.8f, 1.0f };

            // The shader is evaluated in the canvas coordinates in force at draw time, which is
            // after Translate, so its center is relative to the particle's position.
            using (var shader = SKShader.CreateRadialGradient(
                       center: new SKPoint(offsetX, offsetY),
                       radius: p.Size,
                       colors: paintColors,
                       colorPos: colorStops,
                       SKShaderTileMode.Clamp))
            {
                _paint.Shader = shader;

                canvas.Save();
                canvas.Translate(p.X, p.Y);

                canvas.RotateDegrees(p.Rotation);
                // Ellipticity 0..1 stretches X up to 1.5 times and squashes Y down to 0.7 times
                // the size.
                float radiusX = p.Size * (1f + p.Ellipticity * 0.5f);
                float radiusY = p.Size * (1f - p.Ellipticity * 0.3f);

                // Above 0.3 roughness the outline is rebuilt with fresh random jitter on every
                // frame, so its edge flickers; otherwise a plain oval is drawn.
                if (p.Roughness > 0.3f)
                {
                    using (var roughPath = CreateRoughOval(radiusX, radiusY, p.Roughness))
                        canvas.DrawPath(roughPath, _paint);
                }
                else
                    canvas.DrawOval(new SKRect(-radiusX, -radiusY, radiusX, radiusY), _paint);

                canvas.Restore();
            }
        }

        private static SKPath CreateRoughOval(float radiusX, float radiusY, float roughness)
        {
            var path = new SKPath();
            const int segments = 12;
            // Thirteen points make twelve segments; the last point repeats the start angle with
            // its own jitter before Close. Each point's deviation is added to both radii and
            // reaches at most roughness × radiusX × 0.25, e.g. 2.5 at roughness 0.5 and radiusX
            // 20.
            for (int i = 0; i <= segments; i++)
            {
                float angle = (float)(i * 2 * Math.PI / segments);
                float deviation = (float)(_random.NextDouble() * 2 - 1) * roughness * radiusX * 0.25f;
                float x = (float)(Math.Cos(angle) * (radiusX + deviation));
                float y = (float)(Math.Sin(angle) * (radiusY + deviation));

                if (i == 0) path.MoveTo(x, y);
                else path.LineTo(x, y);
            }

            path.Close();
            return path;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _paint?.Dispose();
            // Render checks _disposed first, so the null paint is not reached through it.
            _paint = null!;
        }
    }
}
