/*
 * Draws a flag bitmap as a row of pieces that follow a vehicle. Render works out an anchor point
 * from the vehicle's position and flag offsets. It then asks the injected geometry strategy for
 * each piece's source slice, destination rectangle and rotation, and draws every piece with one
 * shared paint. The paint is built once in the constructor from the options, so later changes to
 * EnableAntiAlias are not picked up. After Dispose releases the paint, Render throws
 * ObjectDisposedException.
 */
using System;
using Most.WomensDayAnimation.Services.Core.DTO;
using SkiaSharp;

namespace Most.WomensDayAnimation.Services.Rendering.Flag
{
    /// <summary>
    /// Renders a segmented flag with wave effect using segment geometry strategies.
    /// </summary>
    public class FlagRenderer : IDisposable
    {
        private readonly IFlagSegmentGeometryStrategy _geometryStrategy;
        private readonly FlagRenderOptions _options;
        /// <summary>
        /// Owned by this renderer and released in Dispose.
        /// </summary>
        private SKPaint _paint;
        private bool _disposed;

        public FlagRenderer(IFlagSegmentGeometryStrategy geometryStrategy, FlagRenderOptions options)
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
        /// Renders the segmented flag on the provided canvas.
        /// </summary>
        /// <param name="canvas">Target SkiaSharp canvas</param>
        /// <param name="flagBitmap">Flag bitmap to render</param>
        /// <param name="vehicle">Vehicle data containing position and animation state</param>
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

            // Calculate flag anchor position (front/pole edge of flag)
            float flagAnchorX = vehicle.X + vehicle.Width / 2 + vehicle.FlagOffsetX;
            // The X anchor is the vehicle's horizontal middle shifted by FlagOffsetX: a vehicle at
            // X = 100 with Width 250 and an offset of -110 gives 100 + 125 - 110 = 115. The Y
            // anchor takes the vehicle's Y directly, with no half-height term.
            float flagAnchorY = vehicle.Y + vehicle.FlagOffsetY;

            // Render each segment
            for (int i = 0; i < _options.SegmentsCount; i++)
            {
                // A SegmentsCount of zero or less draws nothing. The whole options object goes to
                // the strategy so it can read the amplitude, bend and rotation limits.
                FlagSegmentData segmentData = _geometryStrategy.CalculateSegment(
                    i,
                    _options.SegmentsCount,
                    flagAnchorX,
                    flagAnchorY,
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
            // Save and Restore bracket each piece so its rotation does not pile onto the next
            // piece's. The finally keeps the canvas matrix balanced even if drawing throws.
            canvas.Save();
            try
            {
                // Apply rotation transformation
                canvas.RotateDegrees(segmentData.RotationDegrees, segmentData.RotationCenterX, segmentData.RotationCenterY);

                // Draw the segment
                canvas.DrawBitmap(flagBitmap, segmentData.SourceRect, segmentData.DestinationRect, _paint);
            }
            finally
            {
                canvas.Restore();
            }
        }

        public void Dispose()
        {
            // Later calls return here, so disposing twice is allowed.
            if (_disposed)
                return;

            _paint?.Dispose();
            _paint = null;

            _disposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
