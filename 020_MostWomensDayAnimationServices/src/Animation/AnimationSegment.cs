/*
 * Two endpoints, an orientation flag and a get-only bulb list that each instance creates empty and
 * callers fill in place.
 */
using SkiaSharp;
using System.Collections.Generic;

namespace Most.WomensDayAnimation.Services.Animation
{
	public class AnimationSegment
	{
		public SKPoint Start { get; set; }
		public SKPoint End { get; set; }
		public List<AnimatedBulb> Bulbs { get; } = new List<AnimatedBulb>();
		public bool IsVertical { get; set; }
	}
}
