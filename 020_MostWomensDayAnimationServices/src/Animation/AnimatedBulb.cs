/*
 * Mutable per-bulb state with no behaviour of its own. The brightness and glow values all start at
 * 1.0, TransitionSpeed starts at 3 and Color starts as opaque white.
 */
using SkiaSharp;

namespace Most.WomensDayAnimation.Services.Animation
{
	public class AnimatedBulb
	{
		public SKPoint Position { get; set; }
		public float Brightness { get; set; } = 1.0f;
		public float TargetBrightness { get; set; } = 1.0f;
		public float TransitionSpeed { get; set; } = 3.0f;
		public SKColor Color { get; set; } = new SKColor(255, 255, 255);
		public float BaseBrightness { get; set; } = 1.0f;
		public float BaseGlowIntensity { get; set; } = 1.0f;
		public float GlowIntensity { get; set; } = 1.0f;
		public int Index { get; set; }
		public float CurrentBrightness { get; set; } = 1.0f;
	}
}
