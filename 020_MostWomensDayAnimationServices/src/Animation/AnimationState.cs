/*
 * Running and visible flags, both false initially, plus a mode number starting at 0.
 */
namespace Most.WomensDayAnimation.Services.Animation
{
	public class AnimationState
	{
		public bool IsRunning { get; set; }

		public bool IsVisible { get; set; }

		public int CurrentMode { get; set; } = 0;
	}

}
