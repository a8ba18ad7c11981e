using SkiaSharp;

namespace Most.VictoryDayAnimation.Services.Rendering.Flag;

/// <summary>
/// Flag segment geometry calculation strategy interface (Strategy Pattern).
/// </summary>
public interface IFlagSegmentGeometryStrategy
{
    /// <summary>
    /// segmentIndex is expected to lie in 0..totalSegments-1, with totalSegments above zero,
    /// because the wave strategy divides by it.
    /// </summary>
    FlagSegmentData CalculateSegment(
        int segmentIndex,
        int totalSegments,
        float flagX,
        float flagY,
        float flagWidth,
        float flagHeight,
        float wavePhase,
        FlagRenderOptions options,
        SKBitmap flagBitmap);
}
