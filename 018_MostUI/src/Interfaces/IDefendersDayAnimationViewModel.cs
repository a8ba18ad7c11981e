using Talritra.Application.Interfaces;
using System.Windows.Controls;

namespace Most.UI.Interfaces
{
    /// <summary>
    /// Same members as the Cosmonautics Day contract, kept as a separate type.
    /// </summary>
    public interface IDefendersDayAnimationViewModel : IViewModelBase
    {
        Panel AnimationPanel { get; }
        void ExecuteToggleAnimation(Panel animationHostPanel);
        void StopAnimations();
    }
}
