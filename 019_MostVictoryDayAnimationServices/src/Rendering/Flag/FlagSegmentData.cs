/*
 * Carries one strip's geometry from the segment strategy to FlagRenderer: the bitmap slice to
 * read, where on the canvas to draw it, and the rotation applied first.
 */
using SkiaSharp;

namespace Most.VictoryDayAnimation.Services.Rendering.Flag
{
    /// <summary>
    /// Результат вычисления сегмента флага.
    /// Неизменяемая структура данных для безопасной передачи.
    /// </summary>
    public readonly struct FlagSegmentData
    {
        public SKRect SourceRect { get; }
        public SKRect DestinationRect { get; }
        /// <summary>
        /// In degrees, applied about the point (RotationCenterX, RotationCenterY) before the strip
        /// is drawn.
        /// </summary>
        public float RotationDegrees { get; }
        public float RotationCenterX { get; }
        public float RotationCenterY { get; }

        public FlagSegmentData(
            SKRect sourceRect,
            SKRect destinationRect,
            float rotationDegrees,
            float rotationCenterX,
            float rotationCenterY)
        {
            SourceRect = sourceRect;
            DestinationRect = destinationRect;
            RotationDegrees = rotationDegrees;
            RotationCenterX = rotationCenterX;
            RotationCenterY = rotationCenterY;
        }
    }
}
