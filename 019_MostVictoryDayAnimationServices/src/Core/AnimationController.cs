using System;
using System.Threading.Tasks;
using Most.VictoryDayAnimation.Config;
using Most.VictoryDayAnimation.Services.Core.Interfaces;
using Most.VictoryDayAnimation.ViewModels;

namespace Most.VictoryDayAnimation.Services.Core;

/// <summary>
/// Main coordinator for animation system. Manages animation lifecycle and resources.
/// </summary>
public class AnimationController : IAnimationController
{
    private readonly AnimationConfig _config;
    private readonly IAnimationEngine _engine;
    private readonly MainViewModel _viewModel;
    private bool _isDisposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="AnimationController"/> class.
    /// </summary>
    public AnimationController(
        AnimationConfig config,
        IAnimationEngine engine)
    {
        _config = config;
        _engine = engine;
        // This controller creates the view model over the same engine, and it disposes both.
        _viewModel = new MainViewModel(_config, _engine);
    }

    /// <summary>
    /// Starts the animation.
    /// </summary>
    public async Task StartAsync()
    {
        // Starting after disposal throws, while stopping after disposal is silently ignored.
        // Shutdown paths can therefore call StopAsync in any order.
        if (_isDisposed)
            throw new ObjectDisposedException(nameof(AnimationController));

        // There is no await, so the work runs synchronously and the returned task is already
        // complete.
        _viewModel.StartAnimation();
    }

    /// <summary>
    /// Stops the animation.
    /// </summary>
    public async Task StopAsync()
    {
        if (_isDisposed) return;

        _viewModel.StopAnimation();
    }

    /// <summary>
    /// Notifies about container size changes.
    /// </summary>
    public void UpdateSize(double width, double height)
    {
    }

    /// <summary>
    /// Gets the ViewModel for WPF binding.
    /// </summary>
    public MainViewModel GetViewModel()
    {
        return _viewModel;
    }

    /// <summary>
    /// Gets the current animation state.
    /// </summary>
    public AnimationState GetAnimationState()
    {
        return _engine.GetAnimationState();
    }

    /// <summary>
    /// Releases all resources used by the animation controller.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;

        _isDisposed = true;
        // The view model was built on the engine, so it is released before the engine.
        _viewModel?.Dispose();
        _engine?.Dispose();
    }
}
