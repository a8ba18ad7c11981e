/*
 * Draws a flag bitmap onto a canvas as a row of strips, each rotated on its own so the flag
 * appears to bend. Render derives an attachment point from the vehicle, asks the geometry strategy
 * for every segment's source slice, target rectangle and rotation, and hands each result to
 * RenderSegment. A single SKPaint, created in the constructor from the options, is reused for all
 * strips and released by Dispose; Render throws once the renderer is disposed.
 */
using System;
using SkiaSharp;
using Most.VictoryDayAnimation.Services.Core.DTO;

namespace Most.VictoryDayAnimation.Services.Rendering.Flag
{
    /// <summary>
    /// Рендерер флага. Single Responsibility: только отрисовка.
    /// </summary>
    public class FlagRenderer : IDisposable
    {
        private readonly IFlagSegmentGeometryStrategy _geometryStrategy;
        private readonly FlagRenderOptions _options;
        private SKPaint _paint;
        private bool _disposed;

        public FlagRenderer(
            IFlagSegmentGeometryStrategy geometryStrategy,
            FlagRenderOptions options)
        {
            _geometryStrategy = geometryStrategy ?? throw new ArgumentNullException(nameof(geometryStrategy));
            _options = options ?? throw new ArgumentNullException(nameof(options));

            InitializePaint();
        }

        private void InitializePaint()
        {
            _paint = new SKPaint
            {
                IsAntialias = _options.EnableAntiAlias
            };
        }

        /// <summary>
        /// Рендерит флаг на canvas
        /// </summary>
        public void Render(SKCanvas canvas, SKBitmap flagBitmap, VehicleData vehicle)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(FlagRenderer));
            if (canvas == null)
                throw new ArgumentNullException(nameof(canvas));
            if (flagBitmap == null)
                throw new ArgumentNullException(nameof(flagBitmap));
            if (vehicle == null)
                throw new ArgumentNullException(nameof(vehicle));

            // The anchor sits at the vehicle's horizontal middle plus the flag offset: X 100,
            // Width 200 and FlagOffsetX 10 give 210.
            float flagBaseX = vehicle.X + vehicle.Width / 2 + vehicle.FlagOffsetX;
            float flagBaseY = vehicle.Y + vehicle.FlagOffsetY;

            // The index and the full count are both passed so the strategy can place segment i; a
            // count of zero or less draws nothing.
            for (int i = 0; i < _options.SegmentsCount; i++)
            {
                FlagSegmentData segmentData = _geometryStrategy.CalculateSegment(
                    i,
                    _options.SegmentsCount,
                    flagBaseX,
                    flagBaseY,
                    vehicle.FlagWidth,
                    vehicle.FlagHeight,
                    vehicle.FlagWavePhase,
                    _options,
                    flagBitmap);

                RenderSegment(canvas, flagBitmap, segmentData);
            }
        }

        private void RenderSegment(SKCanvas canvas, SKBitmap flagBitmap, FlagSegmentData segmentData)
        {
            // Save, with the Restore in finally, keeps each segment's rotation from carrying into
            // the next segment or later drawing, even if drawing throws.
            canvas.Save();

            try
            {
                // Вращение
                canvas.RotateDegrees(
                    segmentData.RotationDegrees,
                    segmentData.RotationCenterX,
                    segmentData.RotationCenterY);

                // Отрисовка сегмента
                canvas.DrawBitmap(
                    flagBitmap,
                    segmentData.SourceRect,
                    segmentData.DestinationRect,
                    _paint);
            }
            finally
            {
                canvas.Restore();
            }
        }

        public void Dispose()
        {
            // Repeated calls return here, so the paint is disposed only once.
            if (_disposed)
                return;

            _paint?.Dispose();
            _paint = null;
            _disposed = true;

            GC.SuppressFinalize(this);
        }
    }
}
