/*
 * One smoke puff is a mutable record of position, size, life, speeds, growth and fade rates, and
 * shape and lighting values. FlameData is an immutable set holding a flame's base position, width,
 * height, two colours and intensity, all fixed by its constructor.
 */
namespace Most.CosmonauticsDay.Services.Core.DTO
{
    public class SmokeParticleData
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Size { get; set; }
        public float Life { get; set; }
        public float SpeedY { get; set; }
        public float SpeedX { get; set; }
        public float GrowthRate { get; set; }
        public float FadeRate { get; set; }
        public float RandomPhase { get; set; }
        public double CreationTime { get; set; }
        public float Ellipticity { get; set; }
        public float Rotation { get; set; }
        public float Roughness { get; set; }
        /// <summary>
        /// Density is the only particle field with a non-zero default, so a new particle starts
        /// with it at 1 and everything else at 0.
        /// </summary>
        public float Density { get; set; } = 1f;
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }
        public float LightOffset { get; set; }
    }

    /// <summary>
    /// As a readonly struct, a FlameData passed to IFlameRenderer.Render is copied by value and
    /// cannot be changed there.
    /// </summary>
    public readonly struct FlameData
    {
        public SkiaSharp.SKPoint BasePosition { get; }
        public float BaseWidth { get; }
        public float Height { get; }
        public SkiaSharp.SKColor CenterColor { get; }
        public SkiaSharp.SKColor EdgeColor { get; }
        public float Intensity { get; }

        public FlameData(
            SkiaSharp.SKPoint basePosition,
            float baseWidth,
            float height,
            SkiaSharp.SKColor centerColor,
            SkiaSharp.SKColor edgeColor,
            float intensity)
        {
            BasePosition = basePosition;
            BaseWidth = baseWidth;
            Height = height;
            CenterColor = centerColor;
            EdgeColor = edgeColor;
            Intensity = intensity;
        }
    }
}
