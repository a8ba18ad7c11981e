using System;
using SkiaSharp;

namespace Most.VictoryDayAnimation.Services.Rendering.Flag;

/// <summary>
/// Wave flag segment strategy - implements classic sine wave effect.
/// </summary>
public class WaveFlagSegmentStrategy : IFlagSegmentGeometryStrategy
{
    /// <summary>
    /// Cuts the flag bitmap into totalSegments equal vertical strips and places strip segmentIndex.
    /// totalSegments must be above zero, because progress and both strip widths divide by it.
    /// </summary>
    public FlagSegmentData CalculateSegment(
        int segmentIndex,
        int totalSegments,
        float flagX,
        float flagY,
        float flagWidth,
        float flagHeight,
        float wavePhase,
        FlagRenderOptions options,
        SKBitmap flagBitmap)
    {
        // Progress runs from 0 up to (n-1)/n and never reaches 1. For example, segment 3 of 8
        // gives 0.375, so yFactor is 0.625.
        var progress = (float)segmentIndex / totalSegments;
        var segmentWidth = flagWidth / totalSegments;
        var yFactor = 1f - progress; // Later segments wave less

        // 1. Wave offset for this segment (decreasing along the flag)
        var waveY = (float)Math.Sin(wavePhase + progress * Math.PI * 2) *
                    options.WaveAmplitude * yFactor;

        // 2. Non-linear bend via quadratic function: A * (1-t)^2
        var bendY = (float)Math.Pow(1 - progress, 2) * options.MaxVerticalBend;

        // 3. Rotation for this segment (proportional to displacement)
        var rotation = (float)Math.Pow(1 - progress, 2) * options.MaxRotationDegrees;

        // Segment target position (with wave and bend)
        var segmentLeftTarget = flagX + segmentIndex * segmentWidth + waveY;
        var segmentTopTarget = flagY + bendY;

        // Source area from original bitmap
        var sourceX = progress * flagBitmap.Width;
        // The source strip is measured in bitmap pixels, not flagWidth, so each strip is stretched
        // to the destination size.
        var sourceSegmentWidth = flagBitmap.Width / (float)totalSegments;
        var srcRect = new SKRect(
            sourceX,
            0,
            sourceX + sourceSegmentWidth,
            flagBitmap.Height);

        // Destination area with overlap
        var dstLeft = segmentLeftTarget - options.SegmentOverlap;
        var dstTop = segmentTopTarget;
        // Each strip is widened by the overlap on both sides. For example, a 20 px strip with
        // overlap 1 is drawn 22 px wide, which hides seams between rotated neighbours.
        var dstWidth = segmentWidth + (options.SegmentOverlap * 2);
        var dstHeight = flagHeight;
        var dstRect = new SKRect(dstLeft, dstTop, dstLeft + dstWidth, dstTop + dstHeight);

        return new FlagSegmentData(srcRect, dstRect, -rotation, dstLeft, dstTop);
    }
}
