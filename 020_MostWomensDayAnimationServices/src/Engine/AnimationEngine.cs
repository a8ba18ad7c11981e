/*
 * Drives a vehicle service that it creates itself. An idle countdown calls a vehicle
 * automatically, and per-frame updates are forwarded only while the engine is started. The
 * countdown subtracts deltaTime from an interval given in seconds, so Update must receive seconds.
 * The service's start and finish events are re-raised as VehicleStateChanged with true or false.
 */
using SkiaSharp;
using Most.WomensDayAnimation.Config;
using Most.WomensDayAnimation.Services.Core.DTO;
using Most.WomensDayAnimation.Services.Core;
using Most.WomensDayAnimation.Services.Core.Interfaces;
using System;
using Vector2 = Most.WomensDayAnimation.Services.Core.DTO.Vector2;

namespace Most.WomensDayAnimation.Services.Engine
{
	public class AnimationEngine : IAnimationEngine
	{
		private readonly IVehicleService _vehicleService;
		private readonly ISoundService _soundService;

		private SKBitmap _vehicleBitmap;
		
		private bool _isRunning;
		private DateTime _lastUpdateTime;
		private bool _isDisposed;
		private AnimationConfig _config;

		/// <summary>
		/// This comparison is null-safe: with no config, or with an interval of 0 or less, it
		/// yields false and automatic calls stay off.
		/// </summary>
		private bool _isVehicleTimerEnabled => _config?.VehicleAutoCallIntervalSeconds > 0;
		private double _timeUntilNextVehicle;

		private double _canvasWidth = 800;
		private double _canvasHeight = 600;

		private bool _isAnimationEnabled = true;

		public bool IsVehicleRunning => _vehicleService?.IsRunning ?? false;

		public event Action<bool> VehicleStateChanged;

		public AnimationEngine(ISoundService soundService = null)
		{

			_vehicleService = new VehicleService(soundService);
			_soundService = soundService;

			_vehicleService.VehicleStarted += OnVehicleStarted;
			_vehicleService.VehicleFinished += OnVehicleFinished;
		}

		public void SetVehicleVolumeProvider(Func<double> provider)
		{
			if (_vehicleService is VehicleService vehicleService)
			{
				vehicleService.SetVolumeProvider(provider);
			}
		}

		public void Initialize(AnimationConfig config, SKBitmap machineBitmap)
		{
			_config = config;
			_vehicleBitmap = machineBitmap;

			_vehicleService.Initialize(config, machineBitmap);
			
			ResetVehicleTimer();
		}

		private void ResetVehicleTimer()
		{
			_timeUntilNextVehicle = _isVehicleTimerEnabled
				? _config.VehicleAutoCallIntervalSeconds
				: double.MaxValue;
		}

		public void Start()
		{
			if (_isDisposed || _isRunning)
				return;

			_isRunning = true;
			_lastUpdateTime = DateTime.Now;

			if (_vehicleService is VehicleService vehicleService)
			{
				vehicleService.EnsureSoundIsLoaded();
			}

			ResetVehicleTimer();
		}

		public void Stop()
		{
			if (_isDisposed)
				return;

			_isRunning = false;
			// Unlike Pause, Stop resets the vehicle service and restarts the countdown, so a later
			// Start begins from an idle scene.
			_vehicleService.Reset();
			ResetVehicleTimer();
		}

		public void Pause()
		{
			// The vehicle and the countdown are left as they are, so Resume continues where the
			// animation stopped.
			_isRunning = false;
		}

		public void Resume()
		{
			if (!_isAnimationEnabled)
				return;

			_isRunning = true;
			_lastUpdateTime = DateTime.Now;
		}

		public void Update(double deltaTime, double canvasWidth, double canvasHeight)
		{
			if (!_isRunning)
				return;

			_canvasWidth = canvasWidth;
			_canvasHeight = canvasHeight;

			// The countdown runs only while no vehicle is moving. With the default 30 and frames
			// of 0.016 seconds, a vehicle is requested after about 1875 idle frames, and then the
			// timer restarts at 30.
			if (_isVehicleTimerEnabled && !_vehicleService.IsRunning)
			{
				_timeUntilNextVehicle -= deltaTime;
				if (_timeUntilNextVehicle <= 0)
				{
					RequestVehicle();
					ResetVehicleTimer();
				}
			}

			if (_vehicleService.IsRunning)
				_vehicleService.Update(deltaTime, canvasWidth, canvasHeight);
		}

		public void RequestVehicle()
		{
			// Nothing happens while a vehicle is already running. The canvas size used is the one
			// stored by the last Update, or 800 by 600 before any Update.
			if (!_vehicleService.IsRunning)
				_vehicleService.StartVehicle(_canvasWidth, _canvasHeight);
		}

		public AnimationState GetAnimationState()
		{
			// After disposal the snapshot has no vehicle, an empty particle array and
			// IsVehicleRunning false.
			if (_isDisposed)
				return new AnimationState { SmokeParticles = Array.Empty<SmokeParticleData>() };

			return new AnimationState
			{
				Vehicle = _vehicleService.GetVehicleData(),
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

		public void Dispose()
		{
			if (_isDisposed)
				return;

			// The injected sound service and the bitmap given to Initialize are also disposed, so
			// callers must not keep using either one.
			_isDisposed = true;
			_vehicleService?.Dispose();
			_soundService?.Dispose();
			_vehicleBitmap?.Dispose();
		}
	}

}
