using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using Most.VictoryDayAnimation.ViewModels;

namespace Most.VictoryDayAnimation.Services;

/// <summary>
/// Entry point of the animation for the host application.
/// </summary>
public interface IAnimationService : IDisposable
{
    /// <summary>
    /// Starts the animation in the given panel.
    /// </summary>
    Task StartAsync(Panel hostPanel);

    /// <summary>
    /// Stops the animation.
    /// </summary>
    Task StopAsync();

    /// <summary>
    /// Enables or disables the animation.
    /// </summary>
    void SetAnimationEnabled(bool isEnabled);

    /// <summary>
    /// Gets the main ViewModel.
    /// </summary>
    MainViewModel GetMainViewModel();

    /// <summary>
    /// Gets the default sound volume.
    /// </summary>
    double GetDefaultSoundVolume();

    /// <summary>
    /// Updates window visibility state.
    /// </summary>
    void SetWindowVisibility(bool isVisible);

    /// <summary>
    /// Immediately stops the animation.
    /// </summary>
    Task StopImmediateAsync();
}
