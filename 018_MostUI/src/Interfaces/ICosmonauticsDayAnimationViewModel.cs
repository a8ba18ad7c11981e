/*
 * Contract for a view model that toggles an animation inside a given host panel and can stop its
 * animations.
 */
using Talritra.Application.Interfaces;
using System.Windows.Controls;

namespace Most.UI.Interfaces
{
    public interface ICosmonauticsDayAnimationViewModel : IViewModelBase
    {
        Panel AnimationPanel { get; }
        void ExecuteToggleAnimation(Panel animationHostPanel);
        void StopAnimations();
    }
}
