using SkiaSharp;

namespace Most.WomensDayAnimation.Services.Rendering.Flag
{
	public interface IFlagSegmentGeometryStrategy
	{
		/// <summary>
		/// totalSegments must be positive; the wave implementation divides by it.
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
}
