/*
 * Contract that takes a WPF host panel, a time step per update, a mode number and a visibility
 * flag, and returns bulbs and state.
 */
using System.Collections.Generic;

namespace Most.WomensDayAnimation.Services.Animation
{
	public interface IAnimationService
	{
		void InitializeSegments(System.Windows.Controls.Panel hostPanel);
		void UpdateAnimation(double deltaTime);
		List<AnimatedBulb> GetAnimatedBulbs();
		void SetMode(int mode);
		void SetVisible(bool visible);
		AnimationState GetState();
	}
}
