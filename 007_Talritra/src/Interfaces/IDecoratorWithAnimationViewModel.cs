/*
 * Lets a decorator view model be told to stop its running animations.
 */
namespace Talritra.Interfaces
{
	public interface IDecoratorWithAnimationViewModel
	{
		void StopAnimations();
	}
}
