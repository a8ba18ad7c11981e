/*
 * Cuts a flag bitmap into vertical strips and places each strip with a wave offset, a vertical
 * bend and a rotation. All three are strongest at strip 0 and fade toward the last strip.
 * flagBitmap must not be null and totalSegments must be positive.
 */
namespace Most.WomensDayAnimation.Services.Rendering.Flag
{
	public class WaveFlagSegmentStrategy : IFlagSegmentGeometryStrategy
	{
		public FlagSegmentData CalculateSegment(int segmentIndex, int totalSegments,
			float flagX, float flagY, float flagWidth, float flagHeight,
			float wavePhase, FlagRenderOptions options, SkiaSharp.SKBitmap flagBitmap)
		{
			// With 10 strips, strip 0 has ratio 0 and gets the full wave and bend. Strip 5 keeps a
			// wave factor of 0.5 and a bend factor of 0.25, and strip 9 keeps 0.1 and 0.01.
			float segmentRatio = (float)segmentIndex / totalSegments;
			float segmentWidth = flagWidth / totalSegments;

			// 随着段落索引增加，波浪偏移量减小
			float bendFactor = 1.0f - segmentRatio;
			// Adding ratio times 2π spreads one full sine period across the flag, so neighbouring
			// strips sit at different points of the wave.
			float waveOffset = (float)System.Math.Sin(wavePhase + segmentRatio * System.Math.PI * 2)
				* options.WaveAmplitude * bendFactor;

			// 添加垂直弯曲，让波浪底部区域跟随弯曲
			float verticalBendFactor = (float)System.Math.Pow(1.0f - segmentRatio, 2);
			float verticalBend = verticalBendFactor * options.MaxVerticalBend;

			// 添加角度旋转 - 增强边缘旋转效果
			float rotationFactor = (float)System.Math.Pow(1.0f - segmentRatio, 2);
			float randomizedRotation = rotationFactor * options.MaxRotationDegrees;

			// 计算段落在国旗上的位置
			float xPos = flagX + segmentIndex * segmentWidth + waveOffset;
			float yPos = flagY + verticalBend;

			// 计算源矩形
			float sourceX = segmentRatio * flagBitmap.Width;
			// Each strip is an equal share of the bitmap, so the strips cover it without gaps.
			float sourceWidth = flagBitmap.Width / (float)totalSegments;
			SkiaSharp.SKRect sourceRect = new SkiaSharp.SKRect(
				sourceX,
				0,
				sourceX + sourceWidth,
				flagBitmap.Height
			);

			// 计算目标矩形（添加轻微重叠以消除间隙）
			float destX = xPos - options.SegmentOverlap;
			float destY = yPos;
			float destWidth = segmentWidth + options.SegmentOverlap * 2;
			float destHeight = flagHeight;

			SkiaSharp.SKRect destRect = new SkiaSharp.SKRect(destX, destY, destX + destWidth, destY + destHeight);

			return new FlagSegmentData(
				sourceRect,
				destRect,
				-randomizedRotation,
				destX,
				destY
			);
		}
	}
}
