using System;
using SkiaSharp;
using Most.VictoryDayAnimation.Config;
using Most.VictoryDayAnimation.Services.Core.DTO;
using Most.VictoryDayAnimation.Services.Core.Interfaces;

namespace Most.VictoryDayAnimation.Services.Engine;

/// <summary>
/// Animation engine that manages vehicle animations and smoke particles.
/// </summary>
public class AnimationEngine : IAnimationEngine
{
    private readonly IVehicleService _vehicleService;
    private readonly ISoundService? _soundService;
    private SKBitmap? _vehicleBitmap;
    private bool _isRunning;
    private DateTime _lastUpdateTime;
    private bool _isDisposed;
    private AnimationConfig? _config;
    private ISkRenderer? _renderer;
    private double _canvasWidth = 800;
    private double _canvasHeight = 600;
    private bool _isAnimationEnabled = true;
    /// <summary>
    /// Automatic vehicles are on only once a config is set and its interval is positive. Zero or a
    /// negative interval disables them.
    /// </summary>
    private bool _isVehicleTimerEnabled => _config != null && _config.VehicleAutoCallIntervalSeconds > 0;
    private double _timeUntilNextVehicle;
    public event Action<bool>? VehicleStateChanged;

    /// <summary>
    /// Gets whether the vehicle is running.
    /// </summary>
    public bool IsVehicleRunning => _vehicleService?.IsRunning ?? false;

    /// <summary>
    /// Initializes a new instance of the <see cref="AnimationEngine"/> class.
    /// </summary>
    public AnimationEngine(ISoundService? soundService = null, ISkRenderer? renderer = null)
    {
        _vehicleService = new VehicleService(soundService);
        _renderer = renderer;
        _soundService = soundService;
        _vehicleService.VehicleStarted += OnVehicleStarted;
        _vehicleService.VehicleFinished += OnVehicleFinished;
    }

    /// <summary>
    /// Sets the volume provider for vehicle sound.
    /// </summary>
    public void SetVehicleVolumeProvider(Func<double>? provider)
    {
        if (_vehicleService is VehicleService vehicleServiceImpl)
        {
            vehicleServiceImpl.SetVolumeProvider(provider);
        }
    }

    /// <summary>
    /// Initializes the animation engine with configuration and vehicle bitmap.
    /// </summary>
    public void Initialize(AnimationConfig config, SKBitmap machineBitmap)
    {
        _config = config;
        _vehicleBitmap = machineBitmap;
        _vehicleService.Initialize(config, machineBitmap);
        
        ResetVehicleTimer();
    }

    /// <summary>
    /// Resets vehicle timer to the configured auto-call interval.
    /// </summary>
    private void ResetVehicleTimer()
    {
        // When the timer is off, double.MaxValue acts as a countdown that subtracting frame deltas
        // never brings to zero.
        _timeUntilNextVehicle = _isVehicleTimerEnabled ? _config!.VehicleAutoCallIntervalSeconds : double.MaxValue;
    }

    /// <summary>
    /// Starts the animation and resets the vehicle timer.
    /// </summary>
    public void Start()
    {
        // Start does nothing until Initialize has supplied a config, and it does nothing while
        // already running.
        if (_isDisposed || _isRunning) return;
        if (_config == null)
            return;

        _isRunning = true;
        _lastUpdateTime = DateTime.Now;

        if (_vehicleService is VehicleService vehicleServiceImpl)
        {
            // Only the concrete VehicleService gets its sound loaded here. Other IVehicleService
            // implementations skip this step.
            vehicleServiceImpl.EnsureSoundIsLoaded();
        }

        ResetVehicleTimer();
    }

    /// <summary>
    /// Stops the animation and resets timer.
    /// </summary>
    public void Stop()
    {
        if (_isDisposed) return;

        _isRunning = false;
        _vehicleService.Reset();
        ResetVehicleTimer();
    }

    /// <summary>
    /// Pauses the animation.
    /// </summary>
    public void Pause()
    {
        // Unlike Stop, Pause keeps the vehicle, its smoke and the remaining countdown. Resume
        // continues from there.
        _isRunning = false;
    }

    /// <summary>
    /// Resumes the animation.
    /// </summary>
    public void Resume()
    {
        if (!_isAnimationEnabled)
        {
            return;
        }

        _isRunning = true;
        _lastUpdateTime = DateTime.Now;
    }

    /// <summary>
    /// Updates the animation state based on elapsed time and canvas size.
    /// Called periodically to advance vehicle movement, spawn timers, and smoke particles.
    /// </summary>
    public void Update(double deltaTime, double canvasWidth, double canvasHeight)
    {
        if (!_isRunning)
            return;

        _canvasWidth = canvasWidth;
        _canvasHeight = canvasHeight;

        // Timer for automatic vehicle calling
        if (_isVehicleTimerEnabled && !_vehicleService.IsRunning)
        {
            _timeUntilNextVehicle -= deltaTime;
            if (_timeUntilNextVehicle <= 0)
            {
                RequestVehicle();
                // The timer restarts right after the request, even if no vehicle was actually
                // started.
                ResetVehicleTimer();
            }
        }

        if (_vehicleService.IsRunning)
        {
            _vehicleService.Update(deltaTime, canvasWidth, canvasHeight);
        }
    }

    /// <summary>
    /// Immediately stops the animation.
    /// </summary>
    public void StopImmediate()
    {
        // Unlike Stop, this does not check _isDisposed before touching the vehicle service.
        _isRunning = false;
        _vehicleService.StopVehicleImmediate();
        ResetVehicleTimer();
    }

    /// <summary>
    /// Manually requests another vehicle if none is currently running.
    /// </summary>
    public void RequestVehicle()
    {
        if (!_vehicleService.IsRunning)
        {
            // The canvas size is the one stored by the last running Update. Before any Update it
            // is 800 x 600.
            _vehicleService.StartVehicle(_canvasWidth, _canvasHeight);
        }
    }

    /// <summary>
    /// Gets the current animation state.
    /// </summary>
    public AnimationState GetAnimationState()
    {
        // After disposal this returns empty lists, so a render pass can still run without touching
        // disposed services.
        if (_isDisposed)
        {
            return new AnimationState
            {
                Vehicles = Array.Empty<VehicleData>(),
                SmokeParticles = Array.Empty<SmokeParticleData>()
            };
        }

        return new AnimationState
        {
            Vehicles = _vehicleService.GetAllVehicles(),
            SmokeParticles = _vehicleService.GetSmokeParticles(),
            IsVehicleRunning = _vehicleService.IsRunning
        };
    }

    private void OnVehicleStarted()
    {
        VehicleStateChanged?.Invoke(true);
    }

    private void OnVehicleFinished()
    {
        VehicleStateChanged?.Invoke(false);
    }

    /// <summary>
    /// Releases all resources used by the animation engine.
    /// </summary>
    public void Dispose()
    {
        // A repeat call does nothing. The sound service and bitmap handed in by the caller are
        // disposed here as well, so the caller must not use them afterwards.
        if (_isDisposed) return;

        _isDisposed = true;
        _vehicleService?.Dispose();
        _soundService?.Dispose();
        _vehicleBitmap?.Dispose();
    }
}
