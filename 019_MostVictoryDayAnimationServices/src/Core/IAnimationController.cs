using System;
using System.Threading.Tasks;
using Most.VictoryDayAnimation.Services.Core.Interfaces;
using Most.VictoryDayAnimation.ViewModels;

namespace Most.VictoryDayAnimation.Services.Core;

/// <summary>
/// Main coordinator for animation system. Manages animation lifecycle and resources.
/// </summary>
public interface IAnimationController : IDisposable
{
    /// <summary>
    /// Starts the animation.
    /// </summary>
    Task StartAsync();

    /// <summary>
    /// Stops the animation.
    /// </summary>
    Task StopAsync();

    /// <summary>
    /// Notifies about container size changes.
    /// </summary>
    void UpdateSize(double width, double height);

    /// <summary>
    /// Gets the ViewModel for WPF binding.
    /// </summary>
    MainViewModel GetViewModel();

    /// <summary>
    /// Gets the current animation state.
    /// </summary>
    AnimationState GetAnimationState();
}
