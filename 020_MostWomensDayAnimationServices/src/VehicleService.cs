/*
 * Runs one vehicle pass across the canvas together with its exhaust particles and engine sound.
 * Initialize must be called first to supply the config and vehicle bitmap and to load the flag
 * bitmap. StartVehicle then optionally loads the sound, builds a VehicleData that begins 300 px
 * left of the canvas, plays the sound and raises VehicleStarted. Each frame, Update moves the
 * vehicle, ages and spawns particles, and calls StopVehicle once the vehicle reaches its target;
 * StopVehicle stops the sound, clears state and raises VehicleFinished. Callers read the current
 * state through GetVehicleData, GetSmokeParticles and GetFlagBitmap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Most.WomensDayAnimation.Config;
using Most.WomensDayAnimation.Services.Core.DTO;
using Most.WomensDayAnimation.Services.Core.Interfaces;
using SkiaSharp;

namespace Most.WomensDayAnimation.Services
{
    public class VehicleService : IVehicleService, IDisposable
    {
        private AnimationConfig _config;
        private SKBitmap _machineBitmap;
        private SKBitmap _flagBitmap;
        private readonly Random _random = new Random();
        private readonly List<SmokeParticleData> _smokeParticles = new List<SmokeParticleData>();

        // Session services
        private readonly ISoundService _soundService;
        
        // Current state
        private VehicleData _currentVehicle;
        private bool _isSoundPreloaded;
        /// <summary>
        /// Seconds since the current run started, used only to drive FlagWavePhase and reset to
        /// zero at each start.
        /// </summary>
        private float _flagWaveTime = 0f;
        /// <summary>
        /// When set, supplies the volume used at playback; otherwise config SoundVolume is used.
        /// </summary>
        private Func<double> _getEffectiveVolume;

        public event Action VehicleStarted;
        public event Action VehicleFinished;

        /// <summary>
        /// True from the moment StartVehicle builds the vehicle until StopVehicle clears it, and
        /// still false while StartVehicle is awaiting the sound load.
        /// </summary>
        public bool IsRunning => _currentVehicle != null;
        public void SetVolumeProvider(Func<double> volumeProvider)
        {
            _getEffectiveVolume = volumeProvider;
        }
        /// <summary>
        /// The sound service is optional; with null every sound step is skipped.
        /// </summary>
        public VehicleService(ISoundService soundService = null)
        {
            _soundService = soundService;
        }

        public void Initialize(AnimationConfig config, SKBitmap vehicleBitmap)
        {
            _config = config;
            _machineBitmap = vehicleBitmap;
            LoadFlagImage();
        }

        private void LoadFlagImage()
        {
            string[] possiblePaths = new string[]
            {
                "pack://application:,,,/Most.WomensDayAnimation;component/Images/flag0803.png"
            };

            foreach (string path in possiblePaths)
            {
                try
                {
                    // The image is loaded through WPF, re-encoded as PNG into memory and decoded
                    // by SkiaSharp, so the resource ends up as an SKBitmap. Any exception moves on
                    // to the next entry.
                    BitmapImage bitmapImage = new BitmapImage(new Uri(path, UriKind.Absolute));

                    using (MemoryStream stream = new MemoryStream())
                    {
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                        encoder.Save(stream);

                        // Rewinds after Save so Decode reads from the start of the PNG data.
                        stream.Position = 0;
                        _flagBitmap = SKBitmap.Decode(stream);
                        return;
                    }
                }
                catch (Exception)
                {
                    // Continue to next path
                }
            }

            // Reached only if every path threw.
            CreateFallbackFlagImage();
        }

        private void CreateFallbackFlagImage()
        {
            _flagBitmap = new SKBitmap(64, 48, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (SKCanvas canvas = new SKCanvas(_flagBitmap))
            {
                canvas.Clear(SKColors.Transparent);
                using (SKPaint paint = new SKPaint { Color = new SKColor(255, 0, 0), IsAntialias = true })
                {
                    // SkiaSharp's DrawRect(x, y, w, h) fills 4..60 by 4..44, leaving a 4-pixel
                    // transparent border around the red block.
                    canvas.DrawRect(4, 4, 56, 40, paint);
                }
            }
        }

        /// <summary>
        /// Ensures the transport sound is loaded. Called from UI thread during window setup.
        /// If not preloaded, starts loading it in the background via Task.Run without waiting for it.
        /// </summary>
        public void EnsureSoundIsLoaded()
        {
            // Skips when the sound is already loaded or no sound service is set. A failed or
            // still-running load leaves the flag false, so a later call starts another load.
            if (_isSoundPreloaded || _soundService == null)
                return;

            // Run the async load on a thread-pool thread, captured but not awaited
            Task.Run(async () =>
            {
                try
                {
                    string soundPath = _config.VehicleType == WomensDayVehicleTypeEnum.Tank
                        ? _config.TankSoundPath
                        : _config.ShipSoundPath;

                    
                    // The flag is written from the thread-pool thread once loading completes.
                    _isSoundPreloaded = await _soundService.LoadAsync(soundPath);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[VehicleType] Sound preload error: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Starts vehicle movement. Sound plays independently if loaded.
        /// </summary>
        public async void StartVehicle(double canvasWidth, double canvasHeight)
        {
            // Any earlier run is stopped first, which raises VehicleFinished even when nothing was
            // running.
            StopVehicle();

            bool soundLoaded = false;

            // Load sound if service available (do not block vehicle start if fails)
            if (_soundService != null && _config.EnableSound)
            {
                try
                {
                    string soundPath = _config.VehicleType == WomensDayVehicleTypeEnum.Tank
                        ? _config.TankSoundPath
                        : _config.ShipSoundPath;
                    // The vehicle is not created until this load finishes. A failure is only
                    // traced, and the pass continues without sound.
                    soundLoaded = await Task.Run(async () => await _soundService.LoadAsync(soundPath));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[Sound] Error loading sound: {ex.Message}");
                }
            }

            // Calculate movement parameters FIRST
            double startX = -300;
            double endX = canvasWidth + 300;
            double travelDistance = Math.Abs(endX - startX);
            
            double pixelsPerSecond = 32;
            double speed = travelDistance / pixelsPerSecond;

            // Worked example: a 1920-wide canvas gives endX 2220 and a 2520 px path, so 2520 / 32
            // = 78.75. With MachineSpeed 1 the clamp to 100..400 raises this to 100, and the pass
            // takes 2520 / 100 = 25.2 seconds because Update adds Speed × deltaTime to BaseX.
            speed = Math.Max((float)(_config.MachineSpeed * 100), Math.Min((float)(_config.MachineSpeed * 400), speed));

            // targetY sits MachineVerticalOffset above the canvas bottom. Y and BaseY are placed
            // half the bitmap height above it, or 90 without a bitmap, matching the 180 default
            // height.
            double targetY = canvasHeight - _config.MachineVerticalOffset;

            // Create vehicle data
            _currentVehicle = new VehicleData
            {
                X = (float)startX,
                TargetX = (float)endX,
                Y = (float)(targetY - (_machineBitmap?.Height / 2 ?? 90)),
                BaseY = (float)(targetY - (_machineBitmap?.Height / 2 ?? 90)),
                Width = _machineBitmap?.Width ?? 250,
                Height = _machineBitmap?.Height ?? 180,
                Speed = (float)speed,
                StartTime = DateTime.Now,
                MovementProgress = 0.0f,
                BaseX = (float)startX,
                TravelDistance = (float)travelDistance,
            
                // Flag offset and dimensions
                FlagOffsetX = _config.VehicleType == WomensDayVehicleTypeEnum.Tank ? -110f : -5f,
                FlagOffsetY = _config.VehicleType == WomensDayVehicleTypeEnum.Tank ? 0f : 0f,
                FlagWidth = 80f,
                FlagHeight = 50f
            };

            // Restarting the flag clock makes each pass's wave start from phase zero.
            _flagWaveTime = 0f;

            // Play sound if loaded (independent of vehicle movement)
            if (_soundService != null && _config.EnableSound && soundLoaded)
            {
                try
                {
                    // PlayVehicleSound is not awaited, so movement starts at once; its body
                    // catches and traces its own errors.
                    _ = PlayVehicleSound(canvasWidth);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[Sound] Error playing: {ex.Message}");
                }
            }
            else
            {
                Trace.WriteLine($"[Sound] Skipping playback: " +
                    $"Service={_soundService != null}, " +
                    $"Enabled={_config?.EnableSound}, " +
                    $"Loaded={soundLoaded}");
            }

            // Start movement
            VehicleStarted?.Invoke();
        }

        /// <summary>
        /// Plays transport sound with capability-based fade control.
        /// Applies fade-in at start and fade-out before transport exits.
        /// </summary>
        private async Task PlayVehicleSound(double canvasWidth)
        {
            try
            {
                if (_soundService == null || _config == null)
                    return;

                string soundPath = _config.VehicleType == WomensDayVehicleTypeEnum.Tank
                    ? _config.TankSoundPath
                    : _config.ShipSoundPath;

                // Duration is at least 1 s, both percentages are clamped to 0..100, and each fade
                // lasts at least 0.1 s. For example, a 10 s sound with 15% fade-in and 20%
                // fade-out gives a 1.5 s fade-in and a 2 s fade-out.
                double transportSoundDurationSeconds = Math.Max(1.0, _config.VehicleTypeSoundDurationSeconds);
                double fadeInPercent = Math.Min(100.0, Math.Max(0.0, _config.SoundFadeInPercent));
                double fadeOutPercent = Math.Min(100.0, Math.Max(0.0, _config.SoundFadeOutPercent));

                double soundFadeInDurationSeconds = Math.Max(0.1, (transportSoundDurationSeconds * fadeInPercent) / 100.0);
                double soundFadeOutDurationSeconds = Math.Max(0.1, (transportSoundDurationSeconds * fadeOutPercent) / 100.0);

                double soundPlayingDurationSeconds = transportSoundDurationSeconds;

                // Play sound with fade in capability
                double volume = _getEffectiveVolume?.Invoke() ?? _config.SoundVolume;
                // Volume is read once at the start, from the provider if set, otherwise from
                // config.
                _soundService.PlayWithFade(volume, soundFadeInDurationSeconds);

                // Schedule fade out before sound duration ends
                double fadeOutStartMs = soundPlayingDurationSeconds - soundFadeOutDurationSeconds;

                // The wait is in seconds, duration minus fade-out (8 s in the example above). A
                // fade-out of 100% makes it zero, and then no fade-out is scheduled here.
                if (fadeOutStartMs > 0)
                {
                    try
                    {
                        await Task.Delay(TimeSpan.FromSeconds(fadeOutStartMs));
                        
                        // Check if transport is still running before applying fade out
                        if (_currentVehicle != null)
                        {
                            // Fades only if a vehicle is running when the delay ends; after
                            // StopVehicle the sound was already cut by StopImmediate.
                            _soundService.StopWithFade(soundFadeOutDurationSeconds);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[Sound] Error in PlayVehicleSound: {ex.Message}");
            }
        }       

        private void UpdateVehicleTypeMovement(double deltaTime, double canvasHeight)
        {
            if (_currentVehicle == null) return;

            // Speed is in pixels per second, so movement does not depend on frame rate.
            _currentVehicle.BaseX += _currentVehicle.Speed * (float)deltaTime;

            // Recomputed every frame from the current canvas height, so a resize keeps the vehicle
            // at the same distance from the bottom.
            double targetY = canvasHeight - _config.MachineVerticalOffset;
            float baseY = (float)(targetY - (_machineBitmap?.Height / 2 ?? 90));
            _currentVehicle.BaseY = baseY;

            // Progress runs from the -300 start to TargetX and is clamped to 0..1: with TargetX
            // 2220 and BaseX 960, (960 + 300) / 2520 = 0.5.
            float totalDistance = _currentVehicle.TargetX - (-300f);
            float currentDistance = _currentVehicle.BaseX - (-300f);
            _currentVehicle.MovementProgress = Math.Min(1.0f, Math.Max(0, currentDistance / totalDistance));

            // Vibration offsets are added on top of the base position, so BaseX and BaseY stay the
            // plain path used for progress and the finish check.
            _currentVehicle.Y = _currentVehicle.BaseY + _currentVehicle.VibrationOffsetY;
            _currentVehicle.X = _currentVehicle.BaseX + _currentVehicle.VibrationOffsetX;

            // Update flag wave time
            _flagWaveTime += (float)deltaTime;
            // The wave phase grows by 8 per second of run time.
            _currentVehicle.FlagWavePhase = _flagWaveTime * 8f;
        }

        private void UpdateSmokeParticles(double deltaTime)
        {
            // Walks backwards so RemoveAt does not shift particles that are still to be visited.
            for (int i = _smokeParticles.Count - 1; i >= 0; i--)
            {
                SmokeParticleData smoke = _smokeParticles[i];
                // Age comes from wall-clock time, whereas movement uses deltaTime.
                double lifeTime = (DateTime.Now - smoke.CreationTime).TotalSeconds;

                smoke.X += smoke.SpeedX * (float)deltaTime;
                smoke.Y += smoke.SpeedY * (float)deltaTime;
                smoke.Size += smoke.GrowthRate * (float)deltaTime;
                // Life drops by SmokeFadeRate per second from its starting SmokeOpacity, so
                // opacity 0.8 with fade rate 0.4 lasts about 2 seconds.
                smoke.Life -= (float)(_config.SmokeFadeRate * deltaTime);
                smoke.Rotation += smoke.RotationSpeed * (float)deltaTime;

                // Apply turbulence if enabled
                if (_config.EnableSmokeTurbulence)
                {
                    ApplySmokeTurbulence(ref smoke, deltaTime, lifeTime);
                }

                // Remove if invisible
                if (smoke.Life <= 0 || smoke.Size > _config.SmokeMaxSize * 1.5)
                {
                    // Particles that have faded out or grown past 1.5 × SmokeMaxSize are dropped.
                    // The others are stored back at index i so the updated values persist.
                    _smokeParticles.RemoveAt(i);
                }
                else
                {
                    _smokeParticles[i] = smoke;
                }
            }
        }

        private void ApplySmokeTurbulence(ref SmokeParticleData smoke, double deltaTime, double lifeTime)
        {
            // Horizontal and vertical drift follow the sine and cosine of the particle's age plus
            // a per-particle phase, scaled by deltaTime. The vertical part uses 0.7 of the
            // strength.
            float turbulenceX = (float)(Math.Sin(lifeTime * 3.0 + smoke.TurbulencePhase) *
                                      _config.SmokeTurbulenceStrength * deltaTime);
            float turbulenceY = (float)(Math.Cos(lifeTime * 2.0 + smoke.TurbulencePhase * 1.5) *
                                      _config.SmokeTurbulenceStrength * 0.7f * deltaTime);

            smoke.X += turbulenceX;
            smoke.Y += turbulenceY;

            // Slow down as smoke expands
            float expansionFactor = (float)Math.Max(0.1, 1.0 - (smoke.Size / _config.SmokeMaxSize));
            smoke.SpeedX *= expansionFactor;
            smoke.SpeedY *= expansionFactor;
        }

        private void GenerateSmokeIfNeeded(double deltaTime)
        {
            if (_currentVehicle == null || !_config.EnableSmoke) return;

            // The emission chance per frame is 0.5 × deltaTime × 60. That is about 0.5 at 60 fps,
            // or roughly 30 bursts per second, and certain once a frame lasts 1/30 s or longer.
            // Each burst adds SmokeParticlesPerEmission particles.
            if (_random.NextDouble() < 0.5 * deltaTime * 60)
            {
                for (int i = 0; i < _config.SmokeParticlesPerEmission; i++)
                {
                    _smokeParticles.Add(CreateSmokeParticle());
                }
            }
        }

        private SmokeParticleData CreateSmokeParticle()
        {
            // Exhaust offsets are scaled from a 250 × 180 reference size to the vehicle's actual
            // size, so a 500-wide vehicle doubles ExhaustOffsetX.
            float particleX = _currentVehicle.X + (float)(_config.ExhaustOffsetX * _currentVehicle.Width / 250.0);
            float particleY = _currentVehicle.Y + (float)(_config.ExhaustOffsetY * _currentVehicle.Height / 180.0);

            // Jitter spreads spawn points by ±7.5 px horizontally and ±5 px vertically.
            float randomOffsetX = (float)((_random.NextDouble() * 15) - 7.5);
            float randomOffsetY = (float)((_random.NextDouble() * 10) - 5);

            // Get color for this particle based on randomization settings
            SKColor centerColor;
            // A random colour is used only when randomizing is on and the option list has at least
            // one entry; otherwise the fixed CenterR/G/B colour is used.
            if (_config.DaisyConfig.RandomizeCenterColor && _config.DaisyConfig.CenterColorOptions?.Count > 0)
            {
                // Select a random color from the available options
                lock (_random) // Ensure thread safety if used across threads
                {
                    int colorIndex = _random.Next(_config.DaisyConfig.CenterColorOptions.Count);
                    centerColor = _config.DaisyConfig.CenterColorOptions[colorIndex];
                }
            }
            else
            {
                // Use the default/fixed color
                centerColor = new SKColor(
                    _config.DaisyConfig.CenterR,
                    _config.DaisyConfig.CenterG,
                    _config.DaisyConfig.CenterB
                );
            }

            // Drift and rise speeds are negated, so particles move toward smaller X and Y. Drift
            // varies between 50 and 100% of config, rise between 80 and 120%, growth between 70
            // and 130%, and rotation speed between -1 and 1 per second.
            return new SmokeParticleData
            {
                X = particleX + randomOffsetX,
                Y = particleY + randomOffsetY,
                Size = (float)(_config.SmokeMinSize + _random.NextDouble() * 8),
                Life = (float)_config.SmokeOpacity,
                SpeedX = (float)(-_config.SmokeDriftSpeed * (0.5 + _random.NextDouble() * 0.5)),
                SpeedY = (float)(-_config.SmokeRiseSpeed * (0.8 + _random.NextDouble() * 0.4)),
                GrowthRate = (float)(_config.SmokeGrowthRate * (0.7 + _random.NextDouble() * 0.6)),
                Rotation = (float)(_random.NextDouble() * 360),
                RotationSpeed = (float)(_random.NextDouble() * 2 - 1),
                TurbulencePhase = (float)(_random.NextDouble() * Math.PI * 2),
                CreationTime = DateTime.Now,
                CenterColor = centerColor // Store the selected color in the particle data
            };
        }

        /// <summary>
        /// Returns a read-only view over the live list, so it reflects later updates and is emptied
        /// by StopVehicle.
        /// </summary>
        public IReadOnlyList<SmokeParticleData> GetSmokeParticles() => _smokeParticles.AsReadOnly();

        public void Update(double deltaTime, double canvasWidth, double canvasHeight)
        {
            // Movement runs before the finish check, so the vehicle still moves in the frame where
            // BaseX reaches TargetX and is stopped afterwards.
            UpdateVehicleTypeMovement(deltaTime, canvasHeight);

            if (_config.EnableSmoke && _currentVehicle != null)
            {
                // Existing particles are aged before new ones are added, so fresh particles are
                // not moved in the frame they appear.
                UpdateSmokeParticles(deltaTime);
                GenerateSmokeIfNeeded(deltaTime);
            }

            // Only BaseX is compared, so vibration cannot end or prolong the pass.
            if (_currentVehicle != null && _currentVehicle.BaseX >= _currentVehicle.TargetX)
            {
                StopVehicle();
            }
        }

        public void StopVehicle()
        {
            if (_soundService != null)
            {
                try
                {
                    // Errors from the sound service are traced, so clearing state and raising
                    // VehicleFinished still happen.
                    _soundService.StopImmediate();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[Sound] Error stopping sound: {ex.Message}");
                }
            }

            // Clearing the vehicle makes IsRunning false and stops movement and smoke updates in
            // Update.
            _currentVehicle = null;
            _smokeParticles.Clear();
            VehicleFinished?.Invoke();
        }

        /// <summary>
        /// Same as StopVehicle, including the VehicleFinished event.
        /// </summary>
        public void Reset()
        {
            StopVehicle();
        }

        public VehicleData GetVehicleData() => _currentVehicle;
        public SKBitmap GetFlagBitmap() => _flagBitmap;

        public void Dispose()
        {
            StopVehicle();
            // The vehicle bitmap handed in through Initialize is disposed here too, so it must not
            // be used after this service is disposed.
            _machineBitmap?.Dispose();
            _flagBitmap?.Dispose();
            // _soundService is managed externally; do not dispose here
        }
    }
}
