using System;
using SkiaSharp;
using Most.VictoryDayAnimation.Config;

namespace Most.VictoryDayAnimation.Services.Core.Interfaces;

/// <summary>
/// Manages animation state, timing, and lifecycle of tank/ship movements and smoke effects.
/// </summary>
public interface IAnimationEngine : IDisposable
{
    /// <summary>
    /// Initializes the animation engine with configuration, pre-loaded image resource, and vehicle bitmap.
    /// </summary>
    /// <param name="config">Animation configuration parameters.</param>
    /// <param name="machineBitmap">The vehicle image bitmap (ship or tank).</param>
    void Initialize(AnimationConfig config, SKBitmap machineBitmap);

    /// <summary>
    /// Starts the animation by initializing all required resources and resetting state.
    /// </summary>
    void Start();

    /// <summary>
    /// Stops the animation thread and immediately stops current vehicle animation.
    /// </summary>
    void Stop();

    /// <summary>
    /// Pauses the animation while maintaining all animation states.
    /// </summary>
    void Pause();

    /// <summary>
    /// Resumes animation from paused state.
    /// </summary>
    void Resume();

    /// <summary>
    /// Immediately stops animation and sets vehicle state to not running.
    /// </summary>
    void StopImmediate();

    /// <summary>
    /// Updates the animation state based on elapsed time and canvas size.
    /// Called periodically to advance vehicle movement, spawn timers, and smoke particles.
    /// </summary>
    /// <param name="deltaTime">Elapsed time since last update in seconds.</param>
    /// <param name="canvasWidth">Available canvas width for rendering.</param>
    /// <param name="canvasHeight">Available canvas height for rendering.</param>
    void Update(double deltaTime, double canvasWidth, double canvasHeight);

    /// <summary>
    /// Manually triggers another vehicle if none is currently running.
    /// </summary>
    void RequestVehicle();

    /// <summary>
    /// Gets whether the vehicle animation is currently running.
    /// </summary>
    bool IsVehicleRunning { get; }

    /// <summary>
    /// Gets the current animation state for rendering containing vehicle position and smoke particles.
    /// </summary>
    AnimationState GetAnimationState();

    /// <summary>
    /// Sets the volume provider function that dynamically returns current volume for vehicle sound.
    /// </summary>
    /// <param name="volumeProvider">Function that returns current volume (0...1), or null to use default config volume.</param>
    void SetVehicleVolumeProvider(Func<double>? volumeProvider);

    /// <summary>
    /// Event triggered when vehicle starts or finishes movement.
    /// </summary>
    event Action<bool>? VehicleStateChanged;
}
