/*
 * Carries the result of one flag-piece calculation: which part of the flag bitmap to copy, where
 * it lands on the canvas, and the angle and pivot point of the rotation applied before drawing. As
 * a readonly struct, each value is fixed once constructed.
 */
using SkiaSharp;

namespace Most.WomensDayAnimation.Services.Rendering.Flag
{
    /// <summary>
    /// Encapsulates computed rectangles and transformation data for a flag segment.
    /// </summary>
    public readonly struct FlagSegmentData
    {
        public SKRect SourceRect { get; }
        public SKRect DestinationRect { get; }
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
