/*
 * Draws one frame with SkiaSharp: it scales the canvas for DPI, then paints snow piles and
 * snowflakes. Only when a snowplow is given does it add the machine bitmap, the snowball and the
 * smoke, so each layer covers the ones before it. Initialize stores the config and builds six
 * unit-sized snowflake paths plus a tiled speckle shader. Each flake is drawn by translating,
 * rotating and scaling the canvas by its size before filling the path picked by its Type. The
 * snowball is layered from a radial gradient, the cached speckle texture in soft-light blend, an
 * optional blurred outline and small highlight spots, while piles become smoothed closed outlines
 * with shadow, fill, stroke and seeded dots; after Dispose, Render does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppColor = System.Windows.Media.Color;
using Most.NewYearAnimation.Config;
using Most.NewYearAnimation.Services.Core.DTO;
using Most.NewYearAnimation.Services.Core.Interfaces;
using SkiaSharp;

namespace Most.NewYearAnimation.Services.Rendering
{
    public class SkRenderer : ISkRenderer
    {
        /// <summary>
        /// Set once by Dispose; Render returns at once when it is true.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Whatever bitmap is held when Dispose runs is disposed by this class.
        /// </summary>
        private SKBitmap _machineBitmap;
        /// <summary>
        /// Six unit-sized shapes built by PreloadResources; a flake's Type picks one, modulo the
        /// array length.
        /// </summary>
        private SKPath[] _snowflakePaths;
        /// <summary>
        /// Null until Initialize; without it, the snowball paints fall back to fixed colors and no
        /// outline.
        /// </summary>
        private SnowAnimationConfig _config;

        // Кэшированные ресурсы
        private SKShader _snowballShader;
        /// <summary>
        /// Must run before Render draws any flakes, because RenderSnowflakes reads _snowflakePaths
        /// without a null check.
        /// </summary>
        public void Initialize(SnowAnimationConfig config)
        {
            _config = config;
            PreloadResources();
        }
        public void SetMachineBitmap(SKBitmap bitmap)
        {
            _machineBitmap = bitmap;
        }
        /// <summary>
        /// Builds the paths in the order of Type 0 to 5; the shader is made only once, since
        /// EnsureSnowballShader skips it when it already exists.
        /// </summary>
        public void PreloadResources()
        {
            _snowflakePaths = new SKPath[]
            {
                CreateStarSnowflakePath(),
                CreateSimpleSnowflakePath(),
                CreateCrystalSnowflakePath(),
                CreateHexagonSnowflakePath(),
                CreateCrystalSnowflakePuff(),
                CreateCrystalSnowflakeFlower()
            };

            // Инициализация шейдера снега
            EnsureSnowballShader();
        }

        /// <summary>
        /// The DPI scale goes straight onto the caller's canvas without Save and Restore, so it is
        /// still in effect after Render returns.
        /// </summary>
        public void Render(SKCanvas canvas, double dpiScaleX, double dpiScaleY, IReadOnlyList<SnowflakeData> snowflakes, IReadOnlyList<SnowPileData> snowPiles, SnowplowData snowplow, SnowBallData snowBall, IReadOnlyList<SnowplowSmokeParticleData> smokeParticles)
        {
            if (_isDisposed) return;

            // Применяем масштабирование для HiDPI
            canvas.Scale((float)dpiScaleX, (float)dpiScaleY);

            // Порядок отрисовки:
            // 1. Снежные сугробы
            // 2. Снежинки
            // 3. Снегоуборочная машина
            // 4. Снежный ком
            // 5. Дым

            // Рисуем снежные сугробы
            RenderSnowPiles(canvas, snowPiles);

            // Рисуем снежинки
            RenderSnowflakes(canvas, snowflakes);

            // Рисуем снегоуборочную машину (если включена)
            if (snowplow != null)
            {
                // The snowball and smoke are drawn only inside this branch, so they vanish
                // whenever snowplow is null.
                RenderSnowplow(canvas, snowplow);

                // Рисуем снежный ком
                if (snowBall != null)
                {
                    RenderSnowBall(canvas, snowBall);
                }

                // Рисуем дым
                if (smokeParticles != null && smokeParticles.Count > 0)
                {
                    RenderSmokeParticles(canvas, smokeParticles);
                }
            }
        }

        private void RenderSnowplow(SKCanvas canvas, SnowplowData snowplow)
        {
            // Without a bitmap only the machine is skipped; the ball and smoke after it still
            // draw.
            if (_machineBitmap == null) return;

            // Stretches the whole bitmap into the Width by Height box whose top-left corner is X,
            // Y.
            SKRect destRect = new SKRect(
                snowplow.X,
                snowplow.Y,
                snowplow.X + snowplow.Width,
                snowplow.Y + snowplow.Height
            );

            canvas.DrawBitmap(_machineBitmap, destRect);
        }

        private void RenderSnowBall(SKCanvas canvas, SnowBallData snowBall)
        {
            // Balls under radius 2 are skipped. So are balls whose centre lies more than two radii
            // left of 0 or right of the device clip width; radius 10 allows X from -20 to width +
            // 20.
            if (snowBall == null || snowBall.CurrentRadius < 2f) return;

            // Выход за границы экрана
            if (snowBall.Position.X < -snowBall.CurrentRadius * 2 ||
                snowBall.Position.X > canvas.DeviceClipBounds.Width + snowBall.CurrentRadius * 2)
                return;

            // Save here and Restore in finally keep the translate and rotate from leaking, even
            // when a draw throws and the catch swallows the error, dropping the ball for this
            // frame only.
            canvas.Save();
            try
            {
                // Moving the origin to the centre and rotating there lets every layer be drawn at
                // 0,0 and turn with the ball.
                canvas.Translate(snowBall.Position.X, snowBall.Position.Y);
                canvas.RotateDegrees(snowBall.Rotation);

                // Градиент
                using (var gradientPaint = CreateSnowBallGradientPaint(snowBall))
                {
                    canvas.DrawCircle(0, 0, snowBall.CurrentRadius, gradientPaint);
                }

                // Текстура
                using (var texturePaint = CreateSnowBallTexturePaint())
                {
                    canvas.DrawCircle(0, 0, snowBall.CurrentRadius, texturePaint);
                }

                // Контур
                if (snowBall.CurrentRadius > 10f)
                {
                    // The outline appears only above radius 10, and highlights only above 15.
                    using (var outlinePaint = CreateSnowBallOutlinePaint(snowBall))
                    {
                        canvas.DrawCircle(0, 0, snowBall.CurrentRadius, outlinePaint);
                    }
                }

                // Блик
                if (snowBall.CurrentRadius > 15f)
                {
                    RenderSnowBallHighlight(canvas, snowBall);
                }
            }
            catch
            {
                // Игнорируем ошибки рендеринга снежного кома
            }
            finally
            {
                canvas.Restore();
            }
        }
        private void EnsureSnowballShader()
        {
            if (_snowballShader == null)
            {
                // A 64 px tile in Repeat mode covers a ball of any size with the same speckles.
                var pattern = CreateSnowballPattern(64);
                _snowballShader = pattern.ToShader(SKShaderTileMode.Repeat, SKShaderTileMode.Repeat);
            }
        }
        private SKImage CreateSnowballPattern(int size = 64)
        {
            using (var surface = SKSurface.Create(new SKImageInfo(size, size)))
            {
                var canvas = surface.Canvas;
                canvas.Clear(SKColors.Transparent);

                using (var paint = new SKPaint())
                {
                    paint.IsAntialias = true;

                    // The fixed seed gives identical speckles on each build.
                    var rnd = new Random(42);

                    // Добавляем случайные частицы снега разного размера
                    for (int i = 0; i < 12; i++)
                    {
                        float x = (float)(rnd.NextDouble() * size);
                        float y = (float)(rnd.NextDouble() * size);
                        // Radius 1.5 to 4 px and alpha 0.15 to 0.4, which is about byte 38 to 102.
                        float r = 1.5f + (float)(rnd.NextDouble() * 2.5f);
                        float a = 0.15f + (float)(rnd.NextDouble() * 0.25f);

                        paint.Color = new SKColor(255, 255, 255, (byte)(a * 255));
                        canvas.DrawCircle(x, y, r, paint);
                    }
                }

                // Snapshot keeps the pixels as an image that outlives the surface disposed below.
                return surface.Snapshot();
            }
        }
        /// <summary>
        /// Создает кисть с градиентом для снежного кома
        /// </summary>
        private SKPaint CreateSnowBallGradientPaint(SnowBallData snowBall)
        {
            SKColor startColor;
            SKColor endColor;

            // Without config, the ball goes from white at the centre to a translucent light blue
            // at the rim.
            if (_config == null)
            {
                startColor = SKColors.White;
                endColor = SKColors.LightBlue.WithAlpha(160);
            }
            else
            {
                startColor = _config.SnowBallColor.ToSKColor();
                // Fill alpha is a 0..1 fraction: 0.5 gives byte 127.
                endColor = _config.SnowBallFillColor.ToSKColor().WithAlpha((byte)(_config.SnowBallFillAlpha * 255));
            }

            // Centred on 0,0, which RenderSnowBall has already moved to the ball centre; the end
            // color lands exactly on the rim.
            var shader = SKShader.CreateRadialGradient(
                new SKPoint(0, 0),
                snowBall.CurrentRadius,
                new[] { startColor, endColor },
                new[] { 0f, 1f },
                SKShaderTileMode.Clamp);

            return new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                Shader = shader
            };
        }

        private SKPaint CreateSnowBallTexturePaint()
        {
            EnsureSnowballShader();

            // The shared speckle shader at alpha 112 in SoftLight blend shades the gradient
            // beneath it instead of covering it.
            return new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                Shader = _snowballShader,
                Color = SKColors.White.WithAlpha(112),
                BlendMode = SKBlendMode.SoftLight
            };
        }

        /// <summary>
        /// Создает кисть для контура снежного кома
        /// </summary>
        private SKPaint CreateSnowBallOutlinePaint(SnowBallData snowBall)
        {
            // A transparent stroke lets the caller draw the outline unconditionally when it is
            // turned off or there is no config.
            if (_config == null || !_config.EnableSnowBallOutline)
            {
                return new SKPaint
                {
                    Color = SKColors.Transparent,
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true
                };
            }

            var outlineColor = ConvertToSkColor(_config.SnowBallOutlineColor).WithAlpha(170);
            // With no set thickness, the stroke is 3% of the radius but at least 1: radius 50
            // gives 1.5, and radius 20 gives 1.
            var strokeWidth = _config.SnowBallOutlineThickness > 0
                ? (float)_config.SnowBallOutlineThickness
                : Math.Max(1f, snowBall.CurrentRadius * 0.03f);

            // A non-positive sigma falls back to 0.5.
            var blurSigma = _config.SnowBallOutlineBlurSigma > 0
                ? (float)_config.SnowBallOutlineBlurSigma
                : 0.5f;

            return new SKPaint
            {
                Color = outlineColor,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = strokeWidth,
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Round,
                ImageFilter = SKImageFilter.CreateBlur(blurSigma, blurSigma)
            };
        }

        private void RenderSnowBallHighlight(SKCanvas canvas, SnowBallData snowBall)
        {
            float radius = snowBall.CurrentRadius;
            float rotation = snowBall.Rotation;

            if (radius < 10f) return;

            // The rotation in degrees is converted to radians and added to a 135° base. At
            // rotation 0 and radius 40, the spot sits at about -7.07, 7.07 with radius 8.
            float highlightAngle = rotation * (float)Math.PI / 180f + (3 * (float)Math.PI / 4);
            float highlightOffsetFactor = 0.25f;
            float highlightX = (float)Math.Cos(highlightAngle) * radius * highlightOffsetFactor;
            float highlightY = (float)Math.Sin(highlightAngle) * radius * highlightOffsetFactor;
            float highlightRadius = radius * 0.2f;

            using (SKPaint highlightPaint = new SKPaint
            {
                Color = SKColors.LightSteelBlue.WithAlpha(16),
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                ImageFilter = SKImageFilter.CreateBlur(1.5f, 1.5f)
            })
            {
                canvas.DrawCircle(highlightX, highlightY, highlightRadius, highlightPaint);

                // The second spot is 90° further round, at 15% of the radius, sized 12%.
                float secondaryHighlightAngle = highlightAngle + (float)Math.PI / 2;
                float secondaryOffsetFactor = 0.15f;
                float secondaryX = (float)Math.Cos(secondaryHighlightAngle) * radius * secondaryOffsetFactor;
                float secondaryY = (float)Math.Sin(secondaryHighlightAngle) * radius * secondaryOffsetFactor;
                float secondaryRadius = radius * 0.12f;

                using (SKPaint secondaryHighlightPaint = new SKPaint
                {
                    Color = SKColors.LightSteelBlue.WithAlpha(16),
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                    ImageFilter = SKImageFilter.CreateBlur(1.0f, 1.0f)
                })
                {
                    canvas.DrawCircle(secondaryX, secondaryY, secondaryRadius, secondaryHighlightPaint);

                    // The third spot lies opposite the first, 10% out and 8% in size, and is not
                    // blurred.
                    float shadowAngle = highlightAngle + (float)Math.PI;
                    float shadowOffsetFactor = 0.1f;
                    float shadowX = (float)Math.Cos(shadowAngle) * radius * shadowOffsetFactor;
                    float shadowY = (float)Math.Sin(shadowAngle) * radius * shadowOffsetFactor;
                    float shadowRadius = radius * 0.08f;

                    using (SKPaint shadowPaint = new SKPaint
                    {
                        Color = SKColors.LightSteelBlue.WithAlpha(16),
                        Style = SKPaintStyle.Fill,
                        IsAntialias = true
                    })
                    {
                        canvas.DrawCircle(shadowX, shadowY, shadowRadius, shadowPaint);
                    }
                }
            }
        }

        private void RenderSmokeParticles(SKCanvas canvas, IReadOnlyList<SnowplowSmokeParticleData> smokeParticles)
        {
            foreach (var smoke in smokeParticles)
            {
                RenderSingleSmokeParticle(canvas, smoke);
            }
        }
        private void RenderSingleSmokeParticle(SKCanvas canvas, SnowplowSmokeParticleData smoke)
        {
            // Life scales alpha: Life 1 gives 180 at the centre and 50 at the edge, and Life 0.5
            // gives 90 and 25.
            SKColor innerColor = SKColors.Black.WithAlpha((byte)(smoke.Life * 180));
            SKColor outerColor = SKColors.Black.WithAlpha((byte)(smoke.Life * 50));

            // The gradient radius is 0.8 times Size but the oval only 0.5 times, so the oval's
            // edge sits 62.5% along the gradient. Size 20 gives an oval of radius 10 inside a
            // gradient of 16.
            using (var shader = SKShader.CreateRadialGradient(
                new SKPoint(smoke.X, smoke.Y),
                smoke.Size * 0.8f,
                new[] { innerColor, outerColor },
                new[] { 0f, 1f },
                SKShaderTileMode.Clamp))
            using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill, Shader = shader })
            {
                SKRect rect = new SKRect(
                    smoke.X - smoke.Size * 0.5f,
                    smoke.Y - smoke.Size * 0.5f,
                    smoke.X + smoke.Size * 0.5f,
                    smoke.Y + smoke.Size * 0.5f
                );

                canvas.Save();
                // Rotating about the particle centre spins the oval in place; Save and Restore
                // undo it for each particle.
                canvas.RotateDegrees(smoke.Rotation, smoke.X, smoke.Y);
                canvas.DrawOval(rect, paint);
                canvas.Restore();
            }
        }
        private void RenderSnowflakes(SKCanvas canvas, IReadOnlyList<SnowflakeData> snowflakes)
        {
            using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill })
            {
                foreach (var flake in snowflakes)
                {
                    // Opacity times StartProgress drives both lightness (80 to 100) and alpha: 0.9
                    // at full progress gives lightness 98 and alpha 229.
                    float adjustedOpacity = flake.Opacity * flake.StartProgress;
                    SKColor baseColor = SKColor.FromHsl(
                        210,
                        50,
                        (byte)(80 + (adjustedOpacity * 20))
                    );

                    paint.Color = baseColor.WithAlpha((byte)(adjustedOpacity * 255));

                    canvas.Save();
                    canvas.Translate(flake.X, flake.Y);
                    canvas.RotateDegrees(flake.Rotation);

                    // Paths fit within about ±0.6 units, so scaling by Size gives the pixel size.
                    // While StartProgress is below 1, the flake is drawn at 50% to 100% of that
                    // size.
                    float scale = flake.Size;
                    if (flake.StartProgress < 1.0f)
                    {
                        scale *= 0.5f + 0.5f * flake.StartProgress;
                    }
                    canvas.Scale(scale);

                    var path = _snowflakePaths[flake.Type % _snowflakePaths.Length];
                    canvas.DrawPath(path, paint);

                    canvas.Restore();
                }
            }
        }
        private void RenderSnowPiles(SKCanvas canvas, IReadOnlyList<SnowPileData> snowPiles)
        {
            // Nothing is drawn for null or empty input.
            if (snowPiles == null || snowPiles.Count == 0) return;

            // Three paints are made once per frame and shared by every pile.
            using (var fillPaint = new SKPaint
            {
                Color = SKColors.White.WithAlpha(204),
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                IsDither = true
            })
            using (var strokePaint = new SKPaint
            {
                Color = SKColors.White.WithAlpha(170),
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1.5f,
                IsDither = true
            })
            using (var shadowPaint = new SKPaint
            {
                Color = SKColors.Blue.WithAlpha(32),
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                IsDither = true
            })
            {
                foreach (var pile in snowPiles)
                {
                    // Piles with no snow or fewer than three contour points are skipped, since
                    // they cannot form an area.
                    if (pile.SnowCount > 0 && pile.ContourPoints != null && pile.ContourPoints.Count >= 3)
                    {
                        RenderSinglePile(canvas, pile, fillPaint, strokePaint, shadowPaint);
                    }
                }
            }
        }
        private void RenderSinglePile(SKCanvas canvas, SnowPileData pile, SKPaint fillPaint, SKPaint strokePaint, SKPaint shadowPaint)
        {
            using (var path = new SKPath())
            {
                path.MoveTo(pile.ContourPoints[0].X, pile.ContourPoints[0].Y);

                for (int i = 1; i < pile.ContourPoints.Count; i++)
                {
                    // Each inner point is reached by a quadratic whose control lies halfway across
                    // in X at the target's Y, so the curve levels out onto the point. From 0,100
                    // to 10,90 the control is 5,90.
                    if (i < pile.ContourPoints.Count - 1)
                    {
                        float controlX = (pile.ContourPoints[i].X + pile.ContourPoints[i - 1].X) / 2;
                        float controlY = pile.ContourPoints[i].Y;
                        path.QuadTo(controlX, controlY, pile.ContourPoints[i].X, pile.ContourPoints[i].Y);
                    }
                    else
                    {
                        // The last point joins by a straight line, and Close then runs straight
                        // back to the first point.
                        path.LineTo(pile.ContourPoints[i].X, pile.ContourPoints[i].Y);
                    }
                }

                path.Close();

                // Shadow, fill and stroke share one path; the fill's alpha of 204 lets the blue
                // underlay tint it.
                canvas.DrawPath(path, shadowPaint);
                canvas.DrawPath(path, fillPaint);
                canvas.DrawPath(path, strokePaint);

                // Dots are added only from ten flakes up.
                if (pile.SnowCount >= 10)
                {
                    DrawSnowTexture(canvas, pile, path.Bounds);
                }
            }
        }
        private void DrawSnowTexture(SKCanvas canvas, SnowPileData pile, SKRect bounds)
        {
            using (var textPaint = new SKPaint
            {
                Color = SKColors.White.WithAlpha(48),
                IsAntialias = true,
                Style = SKPaintStyle.Fill
            })
            {
                // Seeding from CenterX keeps the dot layout identical every frame for a pile that
                // stays put: CenterX 12.3456 seeds 12345.
                var rnd = new Random((int)(pile.CenterX * 1000));
                // Half the snow count, capped at 20: 30 flakes try 15 dots.
                int dotCount = Math.Min(20, pile.SnowCount / 2);

                for (int i = 0; i < dotCount; i++)
                {
                    float x = bounds.Left + (float)rnd.NextDouble() * bounds.Width;
                    float y = bounds.Top + (float)rnd.NextDouble() * bounds.Height;

                    // Candidates that fail the box test are skipped, not retried, so fewer dots
                    // than dotCount can appear.
                    if (IsPointInPile(pile, x, y))
                    {
                        double radius = 1.0 + rnd.NextDouble() * 3.0;
                        canvas.DrawCircle(x, y, (float)radius, textPaint);
                    }
                }
            }
        }

        private bool IsPointInPile(SnowPileData pile, float x, float y)
        {
            // Tests a fixed 60 px wide box around CenterX, reaching from BaseY up by Height, not
            // the drawn contour.
            double contourWidth = 60;
            return x >= pile.CenterX - contourWidth / 2 &&
                   x <= pile.CenterX + contourWidth / 2 &&
                   y <= pile.BaseY &&
                   y >= pile.BaseY - pile.Height;
        }

        private SKColor ConvertToSkColor(AppColor color)
        {
            // Copies the channels one to one, keeping alpha.
            return new SKColor(color.R, color.G, color.B, color.A);
        }
        private SKPath CreateStarSnowflakePath()
        {
            var path = new SKPath();
            // Six spokes 60° apart run from radius 0.2 to 0.6; the 0.1 stroke width becomes 1.2 px
            // at Size 12.
            for (int i = 0; i < 6; i++)
            {
                double angle = i * Math.PI / 3;
                float innerX = (float)(0.2f * Math.Cos(angle));
                float innerY = (float)(0.2f * Math.Sin(angle));
                float outerX = (float)(0.6f * Math.Cos(angle));
                float outerY = (float)(0.6f * Math.Sin(angle));
                path.MoveTo(innerX, innerY);
                path.LineTo(outerX, outerY);
            }
            // The arms are open lines, which a Fill paint never draws: turn them into a fillable outline.
            using (path)
            using (var armPaint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 0.1f, StrokeCap = SKStrokeCap.Round })
                return armPaint.GetFillPath(path);
        }
        private SKPath CreateSimpleSnowflakePath()
        {
            var path = new SKPath();
            // A plain disc of radius 0.3.
            path.AddCircle(0, 0, 0.3f);
            return path;
        }
        private SKPath CreateCrystalSnowflakePath()
        {
            var path = new SKPath();
            // A centre disc of 0.25 plus six discs of 0.15 placed 0.45 out, leaving a 0.05 gap
            // between the centre and each outer disc.
            path.AddCircle(0, 0, 0.25f);
            for (int i = 0; i < 6; i++)
            {
                double angle = i * Math.PI / 3;
                float armX = (float)(0.45f * Math.Cos(angle));
                float armY = (float)(0.45f * Math.Sin(angle));
                path.AddCircle(armX, armY, 0.15f);
            }
            return path;
        }
        private SKPath CreateHexagonSnowflakePath()
        {
            // A closed hexagon with corners on radius 0.4, the first corner on the positive X
            // axis.
            var path = new SKPath();
            for (int i = 0; i < 6; i++)
            {
                double angle = i * Math.PI / 3;
                float x = (float)(0.4f * Math.Cos(angle));
                float y = (float)(0.4f * Math.Sin(angle));
                if (i == 0)
                    path.MoveTo(x, y);
                else
                    path.LineTo(x, y);
            }
            path.Close();
            return path;
        }
        private SKPath CreateCrystalSnowflakePuff()
        {
            var path = new SKPath();
            // Petals of 0.18 at 0.42 and inner discs of 0.12 at 0.25 overlap, and fill as one
            // shape under the path's default winding fill.
            path.AddCircle(0, 0, 0.25f);
            for (int i = 0; i < 6; i++)
            {
                double angle = i * Math.PI / 3;
                float petalX = (float)(0.42f * Math.Cos(angle));
                float petalY = (float)(0.42f * Math.Sin(angle));
                path.AddCircle(petalX, petalY, 0.18f);
                float smallX = (float)(0.25 * Math.Cos(angle));
                float smallY = (float)(0.25 * Math.Sin(angle));
                path.AddCircle(smallX, smallY, 0.12f);
            }
            return path;
        }
        private SKPath CreateCrystalSnowflakeFlower()
        {
            var path = new SKPath();
            path.AddCircle(0, 0, 0.15f);
            for (int i = 0; i < 6; i++)
            {
                double angle = i * Math.PI / 3;
                float cos = (float)Math.Cos(angle);
                float sin = (float)Math.Sin(angle);
                // Each of six spokes runs from the centre to 0.5, with a 0.1 disc at its tip and a
                // crossbar 0.16 long across it at 0.35.
                path.MoveTo(0, 0);
                path.LineTo(0.5f * cos, 0.5f * sin);
                path.AddCircle(0.5f * cos, 0.5f * sin, 0.1f);
                float perpCos = (float)Math.Cos(angle + Math.PI / 2);
                float perpSin = (float)Math.Sin(angle + Math.PI / 2);
                path.MoveTo(0.35f * cos - 0.08f * perpCos, 0.35f * sin - 0.08f * perpSin);
                path.LineTo(0.35f * cos + 0.08f * perpCos, 0.35f * sin + 0.08f * perpSin);
            }
            return path;
        }
        public void Dispose()
        {
            // Repeat calls return early.
            if (_isDisposed) return;
            _isDisposed = true;
            if (_snowflakePaths != null)
            {
                foreach (var path in _snowflakePaths)
                {
                    path?.Dispose();
                }
                _snowflakePaths = null;
            }
            // Disposes the bitmap last given to SetMachineBitmap.
            _machineBitmap?.Dispose();
        }
    }
}
