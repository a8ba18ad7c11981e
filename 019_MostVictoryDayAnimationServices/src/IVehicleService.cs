using System;
using System.Collections.Generic;
using SkiaSharp;
using Most.VictoryDayAnimation.Config;
using Most.VictoryDayAnimation.Services.Core.DTO;

/// <summary>
/// Manages vehicle movement, smoke particles and vehicle sound.
/// </summary>
public interface IVehicleService : IDisposable
{
    /// <summary>
    /// Initializes the service with configuration and vehicle bitmap.
    /// </summary>
    void Initialize(AnimationConfig config, SKBitmap vehicleBitmap);

    /// <summary>
    /// Starts a vehicle run across the canvas.
    /// </summary>
    void StartVehicle(double canvasWidth, double canvasHeight);

    /// <summary>
    /// Stops the current vehicle.
    /// </summary>
    void StopVehicle();

    /// <summary>
    /// Resets the vehicle state.
    /// </summary>
    void Reset();

    /// <summary>
    /// Advances vehicles and smoke particles.
    /// </summary>
    void Update(double deltaTime, double canvasWidth, double canvasHeight);

    /// <summary>
    /// Immediately stops the current vehicle.
    /// </summary>
    void StopVehicleImmediate();

    /// <summary>
    /// Gets all vehicles in the formation.
    /// </summary>
    IReadOnlyList<VehicleData> GetAllVehicles();

    /// <summary>
    /// Gets the leader vehicle.
    /// </summary>
    VehicleData? GetLeaderVehicle();

    /// <summary>
    /// Gets all smoke particles.
    /// </summary>
    IReadOnlyList<SmokeParticleData> GetSmokeParticles();

    /// <summary>
    /// Gets the flag bitmap.
    /// </summary>
    SKBitmap? GetFlagBitmap();

    /// <summary>
    /// Gets whether a vehicle is currently running.
    /// </summary>
    bool IsRunning { get; }

    /// <summary>
    /// Event raised when a vehicle starts moving.
    /// </summary>
    event Action? VehicleStarted;

    /// <summary>
    /// Event raised when a vehicle finishes moving.
    /// </summary>
    event Action? VehicleFinished;
}
