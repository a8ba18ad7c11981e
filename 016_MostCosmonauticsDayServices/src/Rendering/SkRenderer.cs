/*
 * Composes one animation frame on a Skia canvas from a RocketRenderData snapshot. Render scales
 * the canvas by the DPI factors, then draws the rocket bitmap, the flame over it and the smoke
 * over both. All three layers work in the same unscaled layout units. Flame and smoke drawing go
 * to the owned FlameRenderer and SmokeRenderer, which Dispose releases together with the bitmap
 * and the paint.
 */
using System;
using SkiaSharp;
using Most.CosmonauticsDay.Config;
using Most.CosmonauticsDay.Services.Core.DTO;
using Most.CosmonauticsDay.Services.Core.Interfaces;

namespace Most.CosmonauticsDay.Services.Rendering
{
    public class SkRenderer : ISkRenderer
    {
        private readonly AnimationConfig _config;
        private readonly SmokeRenderer _smokeRenderer;
        private readonly FlameRenderer _flameRenderer;
        private SKBitmap? _rocketBitmap;
        private SKPaint _rocketPaint;
        private bool _isDisposed;

        public SkRenderer(AnimationConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _smokeRenderer = new SmokeRenderer();
            _flameRenderer = new FlameRenderer();
            _rocketPaint = new SKPaint
            {
                IsAntialias = true
            };
        }

        /// <summary>
        /// Takes ownership of the bitmap: the previous one is disposed here and the current one in
        /// Dispose.
        /// </summary>
        public void SetRocketBitmap(SKBitmap bitmap)
        {
            _rocketBitmap?.Dispose();
            _rocketBitmap = bitmap;
        }

        public void Render(SKCanvas canvas, double dpiScaleX, double dpiScaleY, RocketRenderData data)
        {
            if (_isDisposed || data?.Rocket == null)
                return;

            // Applied to the canvas's current matrix, so every layer below draws in layout units.
            // Smoke is then given a scale of 1 so it isn't scaled twice.
            canvas.Scale((float)dpiScaleX, (float)dpiScaleY);

            RenderRocketLayer(canvas, data.Rocket);
            RenderFlameLayer(canvas, data);
            RenderSmokeLayer(canvas, data.SmokeParticles);
        }

        private void RenderSmokeLayer(SKCanvas canvas,
            System.Collections.Generic.IReadOnlyList<SmokeParticleData> particles)
        {
            if (particles == null || particles.Count == 0)
                return;

            _smokeRenderer.Render(canvas, particles, 1.0f);
        }
        private void RenderRocketLayer(SKCanvas canvas, RocketData rocket)
        {
            // Without a bitmap the rocket is skipped, but flame and smoke are still drawn.
            if (_rocketBitmap == null)
                return;

            // X is the rocket's horizontal center and Y its bottom edge. Example: X 500, Y 700,
            // Width 100 and Height 200 give the rect from 450,500 to 550,700 before vibration.
            float posX = rocket.X - rocket.Width / 2.0f + rocket.VibrationOffsetX;
            float posY = rocket.Y - rocket.Height + rocket.VibrationOffsetY;

            var destRect = new SKRect(
                posX, posY,
                posX + rocket.Width,
                posY + rocket.Height
            );

            canvas.DrawBitmap(_rocketBitmap, destRect, _rocketPaint);
        }

        private void RenderFlameLayer(SKCanvas canvas, RocketRenderData data)
        {
            var rocket = data.Rocket;

            // The flame's base width is a quarter of the rocket width. With Width 100 and Scale 1
            // that is 25, which FlameRenderer narrows to 16.25 per outer cone.
            float flameWidth = rocket.Width * 0.25f * rocket.Scale;
            float flameHeight = rocket.Height * _config.FlameHeightRatio * rocket.Scale;

            // Anchored at the bottom center and shifted by the same vibration offsets as the
            // bitmap, so the flame shakes with the rocket.
            float flameBaseX = rocket.X + rocket.VibrationOffsetX;
            float flameBaseY = rocket.Y + rocket.VibrationOffsetY;

            var flameData = new FlameData(
                new SKPoint(flameBaseX, flameBaseY),
                flameWidth,
                flameHeight,
                data.FlameColors.Center,
                data.FlameColors.Edge,
                rocket.FlameIntensity
            );

            _flameRenderer.Render(canvas, flameData, _config);
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            _isDisposed = true;
            _smokeRenderer?.Dispose();
            _flameRenderer?.Dispose();
            _rocketBitmap?.Dispose();
            _rocketPaint?.Dispose();
        }
    }
}
