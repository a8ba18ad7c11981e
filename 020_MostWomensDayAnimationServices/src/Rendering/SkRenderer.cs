/*
 * Draws one animation frame with SkiaSharp. It scales the canvas for DPI, stretches the vehicle
 * bitmap over the vehicle's rectangle, passes the flag bitmap and vehicle to a FlagRenderer, and
 * then draws each smoke particle as a daisy that fades with the particle's life. Bitmaps arrive
 * through the two setters and may be null, in which case that layer is skipped. Render draws the
 * flag with `_flagRenderer`, which is created only in Initialize, so Initialize must run before
 * any frame that has a flag bitmap set.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using Most.WomensDayAnimation.Config;
using Most.WomensDayAnimation.Services.Core.Interfaces;
using Most.WomensDayAnimation.Services.Core.DTO;
using Most.WomensDayAnimation.Services.Rendering.Flag;
namespace Most.WomensDayAnimation.Services.Rendering
{
    public class SkRenderer : ISkRenderer
    {
        private bool _isDisposed;
        private readonly Random _random = new Random();
        private SKBitmap _machineBitmap;
        private SKBitmap _flagBitmap;
        private FlagRenderer _flagRenderer;
        private DaisyParticleConfig _daisyConfig;
        public void Initialize(AnimationConfig config)
        {
            var options = new FlagRenderOptions
            {
                SegmentsCount = 12,
                WaveAmplitude = 4f,
                MaxVerticalBend = 12f,
                MaxRotationDegrees = 15f,
                SegmentOverlap = 0.9f,
                EnableAntiAlias = true
            };
            _flagRenderer = new FlagRenderer(new WaveFlagSegmentStrategy(), options);
            // A null config or a null DaisyConfig falls back to a default DaisyParticleConfig, so
            // the particle code can read `_daisyConfig` without checks.
            _daisyConfig = config?.DaisyConfig ?? new DaisyParticleConfig();
        }
        public void SetMachineBitmap(SKBitmap bitmap)
        {
            _machineBitmap = bitmap;
        }
        public void SetFlagBitmap(SKBitmap bitmap)
        {
            _flagBitmap = bitmap;
        }
        public void Render(
            SKCanvas canvas,
            double dpiScaleX,
            double dpiScaleY,
            VehicleData vehicle,
            IReadOnlyList<SmokeParticleData> smokeParticles)
        {
            if (_isDisposed) return;
            // The scale is applied before the null-vehicle check and is never restored here, so it
            // stays on the caller's canvas. All coordinates below are in unscaled units.
            canvas.Scale((float)dpiScaleX, (float)dpiScaleY);
            if (vehicle == null) return;
            RenderVehicle(canvas, vehicle);
            // The flag is drawn after the vehicle so it lies on top of it, and it receives the
            // vehicle data to position itself.
            if (_flagBitmap != null)
            {
                _flagRenderer.Render(canvas, _flagBitmap, vehicle);
            }
            // Smoke is drawn last, over both the vehicle and the flag.
            if (smokeParticles != null && smokeParticles.Count > 0)
            {
                RenderSmokeParticles(canvas, smokeParticles);
            }
        }
        private void RenderVehicle(SKCanvas canvas, VehicleData vehicle)
        {
            if (_machineBitmap == null) return;
            // Position and size become the rectangle's edges. For example, X=10 and Width=100 give
            // left 10 and right 110.
            var rect = new SKRect(
                vehicle.X,
                vehicle.Y,
                vehicle.X + vehicle.Width,
                vehicle.Y + vehicle.Height);
            canvas.DrawBitmap(_machineBitmap, rect, null);
        }
        private void RenderSmokeParticles(SKCanvas canvas, IReadOnlyList<SmokeParticleData> smokeParticles)
        {
            if (smokeParticles == null || smokeParticles.Count == 0) return;

            foreach (var particle in smokeParticles)
            {
                RenderDaisyParticle(canvas, particle);
            }
        }
        private void RenderDaisyParticle(SKCanvas canvas, SmokeParticleData particle)
        {
            // Life acts as opacity. A life of 0.5 gives alpha 127, and 0.01 gives 2, which the
            // next check skips as invisible.
            byte dynamicAlpha = (byte)(particle.Life * 255);
            if (dynamicAlpha < 5) return;

            // The restore sits in `finally` so this particle's translate and rotate never carry
            // over to the next particle, even if a draw call throws.
            canvas.Save();
            try
            {
                canvas.Translate(particle.X, particle.Y);
                canvas.RotateDegrees(particle.Rotation);
                // Every part is sized from 1.2 times the particle size. With Size 10 and
                // CenterSizeRatio 0.2, the center radius is 2.4.
                float maxExpectedSize = particle.Size * 1.2f;
                float dynamicCenterSize = maxExpectedSize * _daisyConfig.CenterSizeRatio;
                int count = _daisyConfig.PetalCount;
                float pl = maxExpectedSize * _daisyConfig.PetalLengthRatio;
                float pw = maxExpectedSize * _daisyConfig.PetalWidthRatio;
                SKColor pc = new SKColor(_daisyConfig.PetalR, _daisyConfig.PetalG, _daisyConfig.PetalB, dynamicAlpha);
                SKColor pOutlineColor = new SKColor(
                    _daisyConfig.PetalOutlineR,
                    _daisyConfig.PetalOutlineG,
                    _daisyConfig.PetalOutlineB,
                    dynamicAlpha
                );
                SKColor cc = particle.CenterColor.WithAlpha(dynamicAlpha);
                using (var petalFillPaint = new SKPaint { Color = pc, IsAntialias = true, Style = SKPaintStyle.Fill })
                using (var petalOutlinePaint = new SKPaint 
                { 
                    Color = pOutlineColor,
                    IsAntialias = true, 
                    Style = SKPaintStyle.Stroke, 
                    StrokeWidth = 0.1f
                })
                {
                    for (int i = 0; i < count; i++)
                    {
                        // Petals are spaced evenly around the center: 8 petals give 45° steps. A
                        // count of 0 draws no petals.
                        float angle = (360f / count) * i;
                        canvas.Save();
                        canvas.RotateDegrees(angle);
                        // Along the rotated y axis the oval runs from -0.2·pl to 0.8·pl, so it
                        // mostly points outward and tucks a little under the center. With pl=10 it
                        // spans -2 to 8.
                        var petalRect = new SKRect(-pw * 0.5f, -pl * 0.2f, pw * 0.5f, pl * 0.8f); 
                        canvas.DrawOval(petalRect, petalFillPaint);
                        canvas.DrawOval(petalRect, petalOutlinePaint);
                        canvas.Restore();
                    }
                }
                using (var centerFillPaint = new SKPaint { Color = cc, IsAntialias = true, Style = SKPaintStyle.Fill })
                using (var centerOutlinePaint = new SKPaint
                {
                    Color = pOutlineColor,
                    IsAntialias = true,
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 0.1f
                })
                {
                    // The center disc is drawn after the petals, so it covers their inner ends.
                    // Its outline reuses the petal outline colour.
                    canvas.DrawCircle(0, 0, dynamicCenterSize, centerFillPaint);
                    canvas.DrawCircle(0, 0, dynamicCenterSize, centerOutlinePaint);
                }
            }
            finally
            {
                canvas.Restore();
            }
        }
        public void Dispose()
        {
            // A repeated Dispose returns here, and once disposed, Render draws nothing.
            if (_isDisposed) return;
            _isDisposed = true;
            _machineBitmap?.Dispose();
            _flagRenderer?.Dispose();
        }
    }
}
