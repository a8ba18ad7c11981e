/*
 * Drives one rocket launch on top of IRocketService. Each Update advances the rocket, picks an
 * engine-sound volume from the current phase, and stops the run once the rocket has left the top
 * of the canvas. GetState combines rocket data and smoke particles with flame colours from
 * IFlameController. Initialize must come before Start and Update, because both read _config.
 * _isRunning gates Update; Start and Resume set it, and Pause and Stop clear it.
 */
using System;
using System.Diagnostics;
using SkiaSharp;
using System.Threading;
using System.Threading.Tasks;
using Most.CosmonauticsDay.Config;
using Most.CosmonauticsDay.Services.Core.DTO;
using Most.CosmonauticsDay.Services.Core.Interfaces;

namespace Most.CosmonauticsDay.Services.Engine
{
    public class AnimationEngine : IAnimationEngine
    {
        private readonly IRocketService _rocketService;
        private readonly IFlameController _flameController;
        private readonly ISoundService _soundService;
        private readonly IVolumeController _volumeController;

        private AnimationConfig _config;
        private SKBitmap _rocketBitmap;
        /// <summary>
        /// This is the canvas size from the latest running Update, and Start hands it to the rocket
        /// service. A Start before any Update therefore passes 0 by 0, and a later Start reuses the
        /// last size seen.
        /// </summary>
        private double _canvasWidth;
        private double _canvasHeight;
        private bool _isRunning;
        private bool _isDisposed;
        private DateTime _lastUpdateTime;

        public bool IsRocketActive => _rocketService?.IsActive ?? false;
        public int CurrentFlameColorIndex => _flameController?.ColorIndex ?? 0;

        public event Action<bool> RocketStateChanged;
        public event Action AnimationCompleted;

        public AnimationEngine(
            IRocketService rocketService,
            IFlameController flameController,
            ISoundService soundService,
            IVolumeController volumeController)
        {
            _rocketService = rocketService ?? throw new ArgumentNullException(nameof(rocketService));
            _flameController = flameController ?? throw new ArgumentNullException(nameof(flameController));
            _soundService = soundService ?? throw new ArgumentNullException(nameof(soundService));
            _volumeController = volumeController ?? throw new ArgumentNullException(nameof(volumeController));
        }

        public void Initialize(AnimationConfig config, SKBitmap rocketBitmap)
        {
            if (_isDisposed) return;

            _config = config ?? throw new ArgumentNullException(nameof(config));
            _rocketBitmap = rocketBitmap;
            _lastUpdateTime = DateTime.Now;

            // The volume controller takes SoundVolume as its base, and OnEffectiveVolumeChanged
            // later relays the controller's value to the sound.
            _rocketService.Initialize(_config, _rocketBitmap);
            _volumeController.SetBaseVolume(_config.SoundVolume);

            // Подписка на изменения громкости (через событие, не через таймер)
            _volumeController.EffectiveVolumeChanged += OnEffectiveVolumeChanged;
        }

        public void Start()
        {
            // Pause also clears _isRunning, so a Start after Pause restarts the rocket instead of
            // continuing it; Resume is the call that continues.
            if (_isDisposed || _isRunning) return;

            _isRunning = true;
            _lastUpdateTime = DateTime.Now;

            // Loading runs in the background, so Update skips its sound branch until IsLoaded
            // turns true. Playback only begins during PreSmoke, so if loading finishes after
            // PreSmoke, this run stays silent.
            if (_config.EnableSound && !_soundService.IsLoaded)
            {
                PreloadSound();
            }

            _rocketService.Start((float)_canvasWidth, (float)_canvasHeight);
            RaiseStateChanged(true);
        }

        private void PreloadSound()
        {
            if (_soundService.IsLoaded) return;

            // The task is discarded and Start returns at once, so any load failure is caught and
            // traced inside the task instead of reaching the caller.
            _ = Task.Run(async () =>
            {
                try
                {
                    var loaded = await _soundService.LoadAsync(_config.EngineSoundPath);
                    Trace.WriteLine($"[Engine] Sound preloaded: {loaded}");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[Engine] Sound preload error: {ex.Message}");
                }
            });
        }

        public void Stop()
        {
            if (_isDisposed)
            {
                return;
            }

            _isRunning = false;
            _rocketService?.Stop();

            // Полная остановка звука с задержкой для завершения операции
            if (_soundService?.IsPlaying == true)
            {
                _soundService.StopImmediate();
                // Небольшая задержка для гарантии остановки звука
                System.Threading.Thread.Sleep(10);
            }

            // Both events fire on every Stop made before Dispose, even if the engine was already
            // stopped.
            RaiseStateChanged(false);
            AnimationCompleted?.Invoke();
        }

        public void Pause()
        {
            // Only Update is affected: the rocket freezes because Update returns early, and the
            // sound is not stopped here.
            if (!_isRunning)
            {
                return;
            }
            _isRunning = false;
        }

        public void Resume()
        {
            if (_isDisposed || _isRunning)
            {
                return;
            }
            _isRunning = true;
            _lastUpdateTime = DateTime.Now;
        }

        public void Update(double deltaTime, double canvasWidth, double canvasHeight)
        {
            if (!_isRunning || _isDisposed)
            {
                return;
            }

            _canvasWidth = canvasWidth;
            _canvasHeight = canvasHeight;

            _rocketService.Update(deltaTime, (float)canvasWidth, (float)canvasHeight);

            // Отдельная логика звука для каждой фазы
            if (_config.EnableSound && _soundService.IsLoaded)
            {
                var phase = _rocketService.CurrentPhase;
                var rocketData = _rocketService.GetRocketData();
                float phaseProgress = rocketData?.PhaseProgress ?? 0f;

                // === ФАЗА PRESMOKE: Загадочное нарастание 5%→40% ===
                double targetVolume = _config.SoundVolume;  // По умолчанию полная громкость

                // PreSmoke and Vibration use fixed fractions, not SoundVolume. At progress 0.5,
                // PreSmoke gives 0.05 + 0.35 × 0.5 = 0.225 and Vibration gives 0.4 + 0.3 = 0.7;
                // the two ramps meet at 0.4.
                if (phase == RocketPhase.PreSmoke)
                {
                    // Плавное нарастание из "ничего" в "загадочное гудение"
                    // 5% в начале → 40% в конце фазы PreSmoke
                    targetVolume = 0.05 + (0.35 * phaseProgress);
                }

                // === ФАЗА VIBRATION: 
                // Тихая дрожь сразу начинается, а не резко появляется ===
                else if (phase == RocketPhase.Vibration)
                {
                    // Плавно от 40% до 100% громкости за время вибрации
                    targetVolume = 0.4 + (0.6 * phaseProgress);
                }

                // === ФАЗА ASCENT: Fade Out ===
                else if (phase == RocketPhase.Ascent && rocketData != null)
                {
                    // Fade Out за 5 секунд до исчезновения ракеты
                    float currentY = rocketData.Y;
                    // Seconds left are estimated as the distance from Y to the line -50 − Height,
                    // divided by MaxAscentSpeed, as if the rocket were already at full speed. With
                    // Y = 1000 and Height = 120 this is 1170 / 400 ≈ 2.93 s, giving a factor of
                    // 0.585 and a volume of about 0.35 at SoundVolume 0.6.
                    float rocketHeight = rocketData.Height;
                    float topScreenEdge = -50 - rocketHeight;
                    
                    float distanceToDisappear = currentY - topScreenEdge;
                    
                    // Fade out последние 5 секунд подъёма
                    float maxSpeed = _config.MaxAscentSpeed;
                    float fadeOutTimeSeconds = distanceToDisappear / maxSpeed;
                    
                    // Outside 0–5 s the volume stays at SoundVolume. A MaxAscentSpeed of 0
                    // produces infinity or NaN, which also fails this test.
                    if (fadeOutTimeSeconds > 0 && fadeOutTimeSeconds <= 5.0)
                    {
                        double fadeFactor = fadeOutTimeSeconds / 5.0; // 1.0 → 0.0
                        targetVolume = _config.SoundVolume * fadeFactor;
                    }
                }

                // Применяем громкость с учётом глобального контроллера
                double finalVolume = targetVolume * _volumeController.GetEffectiveVolume();

                // Запускаем звук когда ракета начинает дымиться
                if (phase == RocketPhase.PreSmoke && !_soundService.IsPlaying)
                {
                    // The SetVolume that follows on the same frame applies the phase volume times
                    // the controller's effective volume, for example 0.225 × 0.5 = 0.1125.
                    _soundService.PlayWithFade(0.05, 0.8);
                }

                // Мгновенно обновляем громкость
                _soundService.SetVolume(finalVolume);
            }

            // Автоматическая остановка после fade-out фазы ascent
            if (_rocketService.CurrentPhase == RocketPhase.Ascent)
            {
                // This is the rocket's bottom edge. Without rocket data the sum is null and the
                // comparison below is false, so the run does not stop.
                var currentY = _rocketService.GetRocketData()?.Y + _rocketService.GetRocketData()?.Height;
                var topScreenEdge = -80f; // Полностью за экраном вверху
                
                if (currentY < topScreenEdge && _isRunning)
                {
                    Stop();
                }
            }
        }

        private void PlayEngineSound()
        {
            double effectiveVolume = _volumeController.GetEffectiveVolume();
            _soundService.PlayWithFade(effectiveVolume, 1.5);
        }

        public void CycleFlameColor()
        {
            if (_isDisposed) return;
            _flameController.CycleColor();
        }

        public RocketRenderData GetState()
        {
            // After Dispose, Rocket and SmokeParticles come back null, so renderers have to handle
            // nulls.
            if (_isDisposed)
                return new RocketRenderData();

            var rocket = _rocketService.GetRocketData();
            // Missing rocket data gives intensity 0, which makes both flame colours fully
            // transparent.
            var flameColors = _flameController.GetGradientColors(rocket?.FlameIntensity ?? 0);

            return new RocketRenderData
            {
                Rocket = rocket,
                SmokeParticles = _rocketService.GetSmokeParticles(),
                FlameColors = flameColors
            };
        }

        public void SetVolumeProvider(Func<double> volumeProvider)
        {
            // Устаревший метод - звук теперь управляется через IVolumeController
        }

        /// <summary>
        /// The controller's value is applied without the phase factor, so the next running Update
        /// replaces it with the phase-scaled volume.
        /// </summary>
        private void OnEffectiveVolumeChanged(double volume)
        {
            if (_isDisposed || _soundService == null || !_soundService.IsLoaded)
                return;

            // Мгновенное обновление громкости при изменении состояния ракеты или глобальной громкости
            _soundService.SetVolume(volume);
        }

        private void RaiseStateChanged(bool isActive)
        {
            RocketStateChanged?.Invoke(isActive);
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;

            // Отписка от событий для правильной очистки ресурсов
            _volumeController.EffectiveVolumeChanged -= OnEffectiveVolumeChanged;

            // The bitmap given to Initialize is disposed along with both services, so the caller
            // should not use it afterwards. The flame and volume controllers are not disposed
            // here.
            _rocketService?.Dispose();
            _soundService?.Dispose();
            _rocketBitmap?.Dispose();
        }
    }
}
