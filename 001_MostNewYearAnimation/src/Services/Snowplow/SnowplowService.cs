using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Most.NewYearAnimation.Config;
using Most.NewYearAnimation.Services.Core.DTO;
using Most.NewYearAnimation.Services.Core.Interfaces;
using SkiaSharp;
// Используем псевдонимы для решения конфликтов
using AppSnowflakeData = Most.NewYearAnimation.Services.Core.DTO.SnowflakeData;

namespace Most.NewYearAnimation.Services.Snowplow
{
    /// <summary>
    /// Сервис для управления новогодней анимацией снегоуборочной машины.
    /// </summary>
    public class SnowplowService : ISnowplowService, IDisposable
    {
        //// ==================== ПОЛЯ ====================  
        private SnowAnimationConfig _config;
        private SKBitmap _machineBitmap;
        private readonly ISoundService _soundService;
        private SnowplowData _currentSnowplow;
        private readonly Random _random = new Random();
        private bool _isSoundPreloaded;
        private SnowBallData _snowBall;
        private ISnowPileService _pileService;
        private Func<double> _getEffectiveVolume;
        /// <summary>
        /// The provider is called on every playback. With no provider, SoundVolume from the config
        /// is used.
        /// </summary>
        public void SetVolumeProvider(Func<double> volumeProvider)
        {
            _getEffectiveVolume = volumeProvider;
        }

        // ==================== КОНСТРУКТОР ====================  
        public SnowplowService(ISoundService soundService = null, ISnowPileService pileService = null)
        {
            // Both services are optional. Without a sound service the run is silent; without a
            // pile service Update clears no piles.
            _soundService = soundService;
            _pileService = pileService;
        }

        /// <summary>
        /// Инициализирует сервис снегоуборочной машины.
        /// </summary>
        /// <param name="config">Конфигурация анимации.</param>
        /// <param name="machineBitmap">Изображение снегоуборочной машины.</param>
        public void Initialize(SnowAnimationConfig config, SKBitmap machineBitmap)
        {
            _config = config;
            _machineBitmap = machineBitmap;
        }

        /// <summary>
        /// Заранее загружает звуковой файл для последующего воспроизведения.
        /// </summary>
        public void EnsureSoundIsLoaded()
        {
            if (_isSoundPreloaded || _soundService == null)
                return;

            // Загружаем звук в фоне
            _ = Task.Run(async () =>
            {
                try
                {
                    // Underlying value 0 of SnowPlowVehicle selects the tank sound; every other
                    // value selects the ship sound.
                    string soundPath = (int)_config.SnowPlowVehicle == 0
                        ? _config.TankSoundPath
                        : _config.ShipSoundPath;

                    // The flag takes the result of LoadAsync only when the load finishes. A failed
                    // or throwing load leaves it false, so a later call tries again.
                    _isSoundPreloaded = await _soundService.LoadAsync(soundPath);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[Snowplow] Sound preload error: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Запускает анимацию снегоуборочной машины.
        /// </summary>
        /// <param name="canvasWidth">Ширина холста.</param>
        /// <param name="canvasHeight">Высота холста.</param>
        public async void StartSnowplow(double canvasWidth, double canvasHeight)
        {
            // Any previous run is cleared first, and its sound stops. SnowplowFinished is raised
            // here even when nothing was running.
            StopSnowplow();

            // Подготовка звука
            bool isSoundReady = false;
            if (_soundService != null && _config.EnableSound)
            {
                try
                {
                    var soundPath = (int)_config.SnowPlowVehicle == 0
                        ? _config.TankSoundPath
                        : _config.ShipSoundPath;


                    // Загружаем звук в фоне
                    var loadTask = await Task.Run(async () =>
                    {
                        return await _soundService.LoadAsync(soundPath);
                    });

                    isSoundReady = loadTask;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[Sound] Error loading sound: {ex.Message}");
                    // Продолжаем без звука
                }
            }

            // Создание объекта снегоуборщика
            float startX = -300;
            // The machine starts 300 px left of the canvas and finishes 300 px past the right
            // edge, so it enters and leaves fully off screen.
            float endX = (float)canvasWidth + 300;
            float totalDistance = Math.Abs(endX - startX);
            float animationDuration = 32f;
            // Worked example: a 1920 px canvas gives endX 2220 and a 2520 px path, so crossing in
            // 32 s needs 78.75 px/s.
            float requiredSpeed = totalDistance / animationDuration;

            float minSpeed = (float)(_config.MachineSpeed * 100d);
            float maxSpeed = (float)(_config.MachineSpeed * 400d);
            // The target speed is clamped to 100–400 times MachineSpeed. With MachineSpeed 1 the
            // 78.75 px/s above becomes 100 px/s, so the crossing takes 25.2 s instead of 32.
            float correctedSpeed = Math.Max(minSpeed, Math.Min(maxSpeed, requiredSpeed));
            double targetTopCoord = canvasHeight - _config.MachineVerticalOffset;
            // Height / 2 is integer division. The 90 fallback is half of the 180 px fallback
            // height. Example: canvas 1080, offset 100, bitmap 180 high gives 980 - 90 = 890.
            float machineYCenter = (float)(targetTopCoord - (_machineBitmap?.Height / 2 ?? 90));
            _currentSnowplow = new SnowplowData
            {
                X = startX,
                TargetX = endX,
                Y = machineYCenter,
                BaseY = machineYCenter,
                Speed = correctedSpeed,
                Width = _machineBitmap?.Width ?? 250,
                Height = _machineBitmap?.Height ?? 180,
                StartTime = DateTime.Now,
                MovementProgress = 0f,
                BaseX = startX,
                TravelDistance = totalDistance,
                SnowInBucket = [],
                SnowCollected = 0
            };
            // Обновляем позиции и границы
            UpdateBucketPosition();
            // The bucket bounds must be computed before this call, because InitializeSnowBall
            // returns without a ball while BucketBounds is empty.
            if (_config.EnableSnowBall)
                InitializeSnowBall(canvasWidth, canvasHeight);
            // Инициализация вибрации
            if (_config.EnableMachineVibration)
                InitializeVibration();

            if (_soundService != null && _config.EnableSound && isSoundReady)
            {
                try
                {
                    _ = PlaySnowplowSound(canvasWidth);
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
                              $"Loaded={isSoundReady}");
            }

            // This is raised only after the sound load finishes. The caller of
            // this async void method regains control at the first await. Until the machine object
            // is created above, Update sees no machine.
            SnowplowStarted?.Invoke();
        }

        private async Task PlaySnowplowSound(double canvasWidth)
        {
            try
            {
                if (_soundService == null || _config == null)
                    return;
                string soundPath = (int)_config.SnowPlowVehicle == 0
                        ? _config.TankSoundPath
                        : _config.ShipSoundPath;

                // Получаем длительность звука из конфига
                double soundDuration = Math.Max(1.0, _config.SnowplowSoundDurationSeconds);

                // Вычисляем длительность fade
                double fadeInDuration = Math.Max(0.1, soundDuration * (Math.Min(100, Math.Max(0, _config.SoundFadeInPercent)) / 100.0));
                // Fades are a clamped 0–100 percent of the duration, with at least 0.1 s each.
                // Example: 10 s, 20 % in and 30 % out give 2 s in, 3 s out and 7 s before the
                // fade-out starts.
                double fadeOutDuration = Math.Max(0.1, soundDuration * (Math.Min(100, Math.Max(0, _config.SoundFadeOutPercent)) / 100.0));

                // A volume provider, when set, overrides SoundVolume on every playback.
                double effectiveVolume = _getEffectiveVolume?.Invoke() ?? _config.SoundVolume;
                _soundService.PlayWithFade(effectiveVolume, fadeInDuration);


                // Ждём конец звука минус fadeOut, затем плавно останавливаем
                double mainDuration = soundDuration - fadeOutDuration;
                // When the fade-out is as long as the whole sound or longer, no fading stop is
                // scheduled here.
                if (mainDuration > 0)
                {
                    try
                    {
                        await Task.Delay(TimeSpan.FromSeconds(mainDuration));
                        // The fading stop runs only if a machine is still active after the delay.
                        // Otherwise StopSnowplow has already stopped the sound at once.
                        if (_currentSnowplow != null)
                        {
                            _soundService.StopWithFade(fadeOutDuration);
                        }
                    }
                    catch (TaskCanceledException) { }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[Sound] Error in PlaySnowplowSound: {ex.Message}");
            }
        }

        /// <summary>
        /// Инициализирует снежный шар в ковше.
        /// </summary>
        /// <param name="canvasWidth">Ширина холста.</param>
        /// <param name="canvasHeight">Высота холста.</param>
        private void InitializeSnowBall(double canvasWidth, double canvasHeight)
        {
            if (!_config.EnableSnowBall)
            {
                return;
            }

            // Проверяем, что снегоуборочная машина создана с правильными границами
            if (_currentSnowplow == null)
            {
                return;
            }

            if (_currentSnowplow.BucketBounds.IsEmpty)
            {
                return;
            }

            // Используем начальный радиус из конфигурации
            float initialRadius = (float)_config.SnowBallInitialRadius;
            // Radii under 5 are raised to 10, not to 5. Example: a configured 3 becomes 10.
            if (initialRadius < 5) initialRadius = 10; // Минимальный радиус для видимости

            // Начальная позиция внутри границ ковша
            float bucketLeft = _currentSnowplow.BucketBounds.Left;
            float bucketRight = _currentSnowplow.BucketBounds.Right;
            float bucketTop = _currentSnowplow.BucketBounds.Top;
            float bucketBottom = _currentSnowplow.BucketBounds.Bottom;
            float bucketWidth = bucketRight - bucketLeft;

            // X позиция: учитываем прижатие к левому краю
            float initialX;
            if (_config.SnowBallAttachToLeftEdge)
            {
                initialX = bucketLeft + (float)_config.SnowBallOffsetX + initialRadius;
            }
            else
            {
                initialX = bucketLeft + bucketWidth / 2 + (float)_config.SnowBallOffsetX;
            }

            float initialY = bucketBottom - (float)_config.SnowBallOffsetY - initialRadius;

            // Проверяем, чтобы шар был внутри ковша
            float minX = bucketLeft + initialRadius;
            float maxX = bucketRight - initialRadius;
            float minY = bucketTop + initialRadius;
            float maxY = bucketBottom - initialRadius;

            // Корректируем позицию, чтобы шар был внутри
            initialX = Math.Max(minX, Math.Min(maxX, initialX));
            // After clamping, the point can still fall outside only when min exceeds max, which
            // happens when the bucket is smaller than the ball's diameter. Example: a 15 px wide
            // bucket with radius 10 gives minX = Left + 10 and maxX = Left + 5.
            initialY = Math.Max(minY, Math.Min(maxY, initialY));

            // Проверяем, что позиция валидна
            if (initialX < minX || initialX > maxX || initialY < minY || initialY > maxY)
            {
                // Центрируем если не получилось
                initialX = bucketLeft + bucketWidth / 2;
                initialY = bucketBottom - initialRadius - 10;
            }

            // CurrentRadius starts small and grows toward TargetRadius in UpdateSnowBallGrowth.
            // AddSnowToBall raises TargetRadius as snow is collected.
            _snowBall = new SnowBallData
            {
                // Начальные размеры маленькие
                CurrentRadius = initialRadius,
                TargetRadius = (float)_config.SnowBallBaseRadius,
                Radius = (float)_config.SnowBallBaseRadius,
                SnowFlakeCount = 0,

                // Вращение
                Rotation = 0,
                RotationSpeed = (float)_config.SnowBallRotationSpeed,
                BaseRotationSpeed = (float)_config.SnowBallRotationSpeed,

                // Позиция - начинаем с WorldSpace!
                Position = new Vector2(initialX, initialY),
                TargetPosition = new Vector2(initialX, initialY),
                StartPositionX = initialX,
                StartPositionY = initialY,

                // Границы
                MinX = minX,
                MaxX = maxX,
                MinY = minY,
                MaxY = maxY,

                // Состояние
                CreationProgress = _currentSnowplow.MovementProgress,
                OffsetFromBucket = new Vector2((float)_config.SnowBallOffsetX, (float)_config.SnowBallOffsetY),
                SurfacePoints = []
            };

            // Генерируем начальную поверхность для маленького шара
            GenerateSnowBallSurface();
        }

        /// <summary>
        /// Инициализирует вибрацию снегоуборщика.
        /// </summary>
        private void InitializeVibration()
        {
            if (_currentSnowplow == null || !_config.EnableMachineVibration)
            {
                return;
            }

            // Устанавливаем базовые координаты
            _currentSnowplow.BaseX = _currentSnowplow.X;
            _currentSnowplow.BaseY = _currentSnowplow.Y;
            _currentSnowplow.VibrationOffsetX = 0;
            _currentSnowplow.VibrationOffsetY = 0;
            _currentSnowplow.LastVibrationTime = DateTime.Now;
            _currentSnowplow.TimeUntilNextVibration = GetRandomVibrationInterval();
            _currentSnowplow.IsVibrating = false;
        }

        /// <summary>
        /// Получает случайный интервал между вибрациями.
        /// </summary>
        /// <returns>Интервал в секундах.</returns>
        private double GetRandomVibrationInterval()
        {
            double min = _config.VibrationIntervalMin;
            double max = _config.VibrationIntervalMax;
            // The result is uniform between min and max. Example: 2 and 5 give intervals of 2–5 s.
            return _random.NextDouble() * (max - min) + min;
        }

        /// <summary>
        /// Обновляет движение снегоуборщика.
        /// </summary>
        /// <param name="deltaTime">Время, прошедшее с предыдущего кадра в секундах.</param>
        /// <param name="canvasHeight">Высота холста.</param>
        private void UpdateSnowplowMovement(double deltaTime, double canvasHeight)
        {
            if (_currentSnowplow == null)
            {
                return;
            }

            // Двигаем снегоуборщик
            _currentSnowplow.BaseX += _currentSnowplow.Speed * (float)deltaTime;

            // Обновляем Y координату на случай изменения настроек
            // Вычисляем позицию так, чтобы нижний край был выше земли
            double targetTopCoord = canvasHeight - _config.MachineVerticalOffset;
            float machineYCenter = (float)(targetTopCoord - (_machineBitmap?.Height / 2 ?? 90));
            // BaseY is recomputed every frame, so changes to MachineVerticalOffset take effect
            // while the machine is moving.
            _currentSnowplow.BaseY = machineYCenter;

            // Вычисляем прогресс движения
            float totalDistance = _currentSnowplow.TargetX - (-300);
            // The -300 here must match startX in StartSnowplow. Progress is clamped to 0..1.
            // Example: TargetX 2220 and BaseX 960 give 1260 / 2520 = 0.5.
            float traveledDistance = _currentSnowplow.BaseX - (-300);
            _currentSnowplow.MovementProgress = Math.Min(1.0f, Math.Max(0.0f, traveledDistance / totalDistance));

            // Обновляем абсолютные позиции
            _currentSnowplow.Y = _currentSnowplow.BaseY + _currentSnowplow.VibrationOffsetY;
            // BaseX advances with speed, and X is BaseX plus the vibration offset. This keeps
            // shaking from adding to or taking from the distance travelled.
            _currentSnowplow.X = _currentSnowplow.BaseX + _currentSnowplow.VibrationOffsetX;

            // Обновляем границы ковша при движении машины
            UpdateBucketPosition();
        }


        /// <summary>
        /// Преобразует координаты ковша в Canvas-пространство с учетом яруса.
        /// </summary>
        private void UpdateBucketPosition()
        {
            if (_currentSnowplow == null)
            {
                return;
            }

            // Позиция ковша в WorldSpace
            float bucketWorldX = _currentSnowplow.X + (float)_config.SnowBucketOffsetX;
            // X follows the vibrating position but Y uses BaseY. Horizontal shaking moves the
            // bucket; vertical shaking does not.
            float bucketWorldY = _currentSnowplow.BaseY + (float)_config.SnowBucketOffsetY;

            _currentSnowplow.BucketBounds = new SKRect(
                bucketWorldX,
                bucketWorldY,
                bucketWorldX + (float)_config.SnowBucketWidth,
                bucketWorldY + (float)_config.SnowBucketHeight
            );

            // Обновляем границы снежного шара
            if (_snowBall != null)
            {
                UpdateSnowBallBounds();
            }
        }

        /// <summary>
        /// Обновляет вибрацию снегоуборщика.
        /// </summary>
        /// <param name="deltaTime">Время, прошедшее с предыдущего кадра в секундах.</param>
        private void UpdateVibration(double deltaTime)
        {
            if (_currentSnowplow == null || !_config.EnableMachineVibration)
            {
                return;
            }

            DateTime currentTime = DateTime.Now;

            // Проверяем, нужно ли начать новую вибрацию
            if (!_currentSnowplow.IsVibrating)
            {
                // The pause is measured from LastVibrationTime, which is set when vibration is
                // initialized and each time a shake stops.
                if ((currentTime - _currentSnowplow.LastVibrationTime).TotalSeconds >= _currentSnowplow.TimeUntilNextVibration)
                {
                    StartVibration();
                }
            }

            // Если вибрация активна, обновляем ее
            if (_currentSnowplow.IsVibrating)
            {
                UpdateCurrentVibration(deltaTime, currentTime);
            }
        }

        /// <summary>
        /// Запускает новую вибрацию.
        /// </summary>
        private void StartVibration()
        {
            if (_currentSnowplow == null)
            {
                return;
            }

            _currentSnowplow.IsVibrating = true;
            _currentSnowplow.VibrationStartTime = DateTime.Now;

            // Устанавливаем параметры вибрации
            _currentSnowplow.CurrentVibrationAmplitude = (float)_config.MachineVibrationAmplitude;
            _currentSnowplow.CurrentVibrationFrequency = (float)_config.MachineVibrationFrequency;
        }

        /// <summary>
        /// Обновляет активную вибрацию.
        /// </summary>
        /// <param name="deltaTime">Время, прошедшее с предыдущего кадра в секундах.</param>
        /// <param name="currentTime">Текущее время.</param>
        private void UpdateCurrentVibration(double deltaTime, DateTime currentTime)
        {
            if (_currentSnowplow == null)
            {
                return;
            }

            double vibrationTime = (currentTime - _currentSnowplow.VibrationStartTime).TotalSeconds;

            // Если вибрация завершена
            if (vibrationTime >= _config.MachineVibrationDuration)
            {
                StopVibration();
                return;
            }

            // Вычисляем смещение в зависимости от типа вибрации
            switch (_config.MachineVibrationType)
            {
                // Types not listed leave the offsets as they were.
                case VibrationType.Horizontal:
                    UpdateHorizontalVibration(vibrationTime);
                    break;
                case VibrationType.Vertical:
                    UpdateVerticalVibration(vibrationTime);
                    break;
                case VibrationType.Circular:
                    UpdateCircularVibration(vibrationTime);
                    break;
            }
        }

        /// <summary>
        /// Обновляет горизонтальную вибрацию.
        /// </summary>
        /// <param name="vibrationTime">Время, прошедшее с начала вибрации в секундах.</param>
        private void UpdateHorizontalVibration(double vibrationTime)
        {
            // Example: 10 Hz with amplitude 3 moves the machine ±3 px, ten cycles per second.
            float angle = (float)(vibrationTime * _currentSnowplow.CurrentVibrationFrequency * 2 * Math.PI);
            _currentSnowplow.VibrationOffsetX = (float)(Math.Sin(angle) * _currentSnowplow.CurrentVibrationAmplitude);
            _currentSnowplow.VibrationOffsetY = 0;
        }

        /// <summary>
        /// Обновляет вертикальную вибрацию.
        /// </summary>
        /// <param name="vibrationTime">Время, прошедшее с начала вибрации в секундах.</param>
        private void UpdateVerticalVibration(double vibrationTime)
        {
            float angle = (float)(vibrationTime * _currentSnowplow.CurrentVibrationFrequency * 2 * Math.PI);
            _currentSnowplow.VibrationOffsetX = 0;
            _currentSnowplow.VibrationOffsetY = (float)(Math.Sin(angle) * _currentSnowplow.CurrentVibrationAmplitude);
        }

        /// <summary>
        /// Обновляет круговую вибрацию.
        /// </summary>
        /// <param name="vibrationTime">Время, прошедшее с начала вибрации в секундах.</param>
        private void UpdateCircularVibration(double vibrationTime)
        {
            float angle = (float)(vibrationTime * _currentSnowplow.CurrentVibrationFrequency * 2 * Math.PI);
            _currentSnowplow.VibrationOffsetX = (float)(Math.Sin(angle) * _currentSnowplow.CurrentVibrationAmplitude);
            // Sine on X and cosine on Y trace a circle; the offset starts at (0, amplitude), not
            // at rest.
            _currentSnowplow.VibrationOffsetY = (float)(Math.Cos(angle) * _currentSnowplow.CurrentVibrationAmplitude);
        }

        /// <summary>
        /// Останавливает текущую вибрацию.
        /// </summary>
        private void StopVibration()
        {
            if (_currentSnowplow == null)
            {
                return;
            }

            _currentSnowplow.IsVibrating = false;
            _currentSnowplow.VibrationOffsetX = 0;
            _currentSnowplow.VibrationOffsetY = 0;
            _currentSnowplow.LastVibrationTime = DateTime.Now;
            _currentSnowplow.TimeUntilNextVibration = GetRandomVibrationInterval();

            // Возвращаем к базовой позиции
            _currentSnowplow.X = _currentSnowplow.BaseX;
            // The rest position is restored at once, rather than waiting for the next movement
            // update.
            _currentSnowplow.Y = _currentSnowplow.BaseY;
        }

        /// <summary>
        /// Обновляет позицию снежного шара в ковше.
        /// </summary>
        /// <param name="deltaTime">Время, прошедшее с предыдущего кадра в секундах.</param>
        private void UpdateSnowBallPosition(double deltaTime)
        {
            // Получаем границы ковша в RenderSpace
            float bucketLeft = _currentSnowplow.BucketBounds.Left;
            // This assumes both the ball and the machine are non-null; UpdateSnowBall checks both
            // before calling.
            float bucketRight = _currentSnowplow.BucketBounds.Right;
            float bucketBottom = _currentSnowplow.BucketBounds.Bottom;

            // ВАЖНО: Вычисляем позицию в RenderSpace
            float ballX;
            float currentRadius = _snowBall.CurrentRadius;

            if (_config.SnowBallAttachToLeftEdge)
            {
                // Прижимаем к левому краю ковша
                ballX = bucketLeft + (float)_config.SnowBallOffsetX + currentRadius;
            }
            else
            {
                // Центрируем внутри ковша
                float bucketWidth = _currentSnowplow.BucketBounds.Width;
                ballX = bucketLeft + bucketWidth / 2 + (float)_config.SnowBallOffsetX;
            }

            // Y позиция с учетом вертикального отступа
            float verticalOffset = CalculateVerticalOffset();
            // The lift above the bucket bottom is 10 + 0.7 × radius, capped at 80 % of bucket
            // height. Example: radius 20 and a 60 px bucket give min(24, 48) = 24.
            float ballY = bucketBottom - (float)_config.SnowBallOffsetY - verticalOffset;

            // Применяем ограничения границ ковша
            ballX = ApplyBucketConstraintsX(ballX);
            ballY = ApplyBucketConstraintsY(ballY);

            // Сохраняем в TargetPosition
            _snowBall.TargetPosition = new Vector2(ballX, ballY);
            // The position jumps straight to the target every frame, with no easing.
            _snowBall.Position = _snowBall.TargetPosition;
        }


        private float CalculateVerticalOffset()
        {
            // Базовый отступ от дна
            float baseOffset = 10;

            // Дополнительный отступ для больших снежных шаров
            float bigBallOffset = _snowBall.CurrentRadius * 0.7f;

            // Отступ с учетом высоты видимой области ковша
            float bucketHeight = (float)_currentSnowplow.BucketBounds.Height;
            float maxOffset = bucketHeight * 0.8f;

            return Math.Min(baseOffset + bigBallOffset, maxOffset);
        }


        /// <summary>
        /// Обновляет частицы дыма.
        /// </summary>
        /// <param name="deltaTime">Время, прошедшее с предыдущего кадра в секундах.</param>
        private void UpdateSmokeParticles(double deltaTime)
        {
            // Обновляем существующие частицы
            for (int i = _smokeParticles.Count - 1; i >= 0; i--)
            {
                // The loop runs backward so RemoveAt does not skip entries. Life starts at
                // SmokeOpacity and drops by SmokeFadeRate per second. Example: 0.6 / 0.3 gives
                // about 2 s, unless size first passes 1.5 × SmokeMaxSize.
                var smoke = _smokeParticles[i];
                double lifeTime = (DateTime.Now - smoke.CreationTime).TotalSeconds;

                // Обновляем позицию
                smoke.X += smoke.SpeedX * (float)deltaTime;
                smoke.Y += smoke.SpeedY * (float)deltaTime;

                // Обновляем размер
                smoke.Size += smoke.GrowthRate * (float)deltaTime;

                // Обновляем прозрачность
                smoke.Life -= (float)(_config.SmokeFadeRate * deltaTime);

                // Обновляем вращение
                smoke.Rotation += smoke.RotationSpeed * (float)deltaTime;

                // Добавляем турбулентность если включено
                if (_config.EnableSmokeTurbulence)
                    ApplySmokeTurbulence(ref smoke, deltaTime, lifeTime);

                // Удаляем если прозрачные или слишком большие
                if (smoke.Life <= 0 || smoke.Size > _config.SmokeMaxSize * 1.5)
                    _smokeParticles.RemoveAt(i);
                else
                    _smokeParticles[i] = smoke;
            }
        }


        /// <summary>
        /// Применяет ограничения границ ковша по X.
        /// </summary>
        private float ApplyBucketConstraintsX(float targetX)
        {
            // Допуск за краями ковша зависит от радиуса шара
            float minDistanceFromEdges = _snowBall.CurrentRadius * 2f;
            float bucketLeft = _currentSnowplow.BucketBounds.Left - minDistanceFromEdges;
            float bucketRight = _currentSnowplow.BucketBounds.Right + minDistanceFromEdges;
            // The ball may extend up to two radii past either side of the bucket. Example: radius
            // 20 allows 40 px beyond each edge.
            return Math.Max(bucketLeft, Math.Min(bucketRight, targetX));
        }

        /// <summary>
        /// Применяет ограничения границ ковша по Y.
        /// </summary>
        private float ApplyBucketConstraintsY(float targetY)
        {
            float bucketTop = _currentSnowplow.BucketBounds.Top + _snowBall.CurrentRadius;
            float bucketBottom = _currentSnowplow.BucketBounds.Bottom - _snowBall.CurrentRadius;
            // The whole ball is kept inside vertically. If the bucket is shorter than the
            // diameter, Math.Max puts the center at Top + radius.
            return Math.Max(bucketTop, Math.Min(bucketBottom, targetY));
        }

        /// <summary>
        /// Обновляет рост снежного шара.
        /// </summary>
        /// <param name="deltaTime">Время, прошедшее с предыдущего кадра в секундах.</param>
        private void UpdateSnowBallGrowth(double deltaTime)
        {
            if (_snowBall.CurrentRadius >= _snowBall.TargetRadius)
            {
                return;
            }

            float growthRate = (float)_config.SnowBallGrowthRate;

            // Замедление роста при больших размерах
            float slowdownFactor = 1.0f / (1.0f + _snowBall.CurrentRadius * 0.02f);

            // Увеличиваем рост от скорости машины
            float speedFactor = 1.0f + (float)(_currentSnowplow.Speed / 300.0);

            // The factor 60 expresses the rate per 60 fps frame. Example: rate 0.5, radius 20
            // (slowdown 1/1.4), speed 150 (factor 1.5) and dt 1/60 give about 0.54 px per frame.
            // The result never overshoots TargetRadius.
            float growth = growthRate * slowdownFactor * speedFactor * (float)deltaTime * 60f;
            _snowBall.CurrentRadius = Math.Min(_snowBall.TargetRadius, _snowBall.CurrentRadius + growth);
        }

        /// <summary>
        /// Обновляет вращение снежного шара.
        /// </summary>
        /// <param name="deltaTime">Время, прошедшее с предыдущего кадра в секундах.</param>
        private void UpdateSnowBallRotation(double deltaTime)
        {
            _snowBall.Rotation += _snowBall.RotationSpeed * (float)deltaTime;

            // Ограничиваем вращение в пределах 0-360 градусов
            if (_snowBall.Rotation > 360) _snowBall.Rotation -= 360;
            // A single wrap per frame keeps the angle in 0..360 degrees only while one frame's
            // step stays under 360.
            if (_snowBall.Rotation < 0) _snowBall.Rotation += 360;

            // Замедляем вращение при большом размере
            if (_snowBall.CurrentRadius > 50)
            {
                float slowdownFactor = 1.0f / (1.0f + (_snowBall.CurrentRadius - 50) * 0.005f);
                // This multiplies RotationSpeed again on every frame while the radius exceeds 50,
                // so the speed decays geometrically until UpdateRotationSlowdown resets it from
                // the config. Example: at radius 70 it shrinks by 1/1.1 each frame.
                _snowBall.RotationSpeed *= slowdownFactor;
            }
        }

        /// <summary>
        /// Обновляет границы снежного шара.
        /// </summary>
        private void UpdateSnowBallBounds()
        {
            if (_snowBall == null || _currentSnowplow == null)
            {
                return;
            }

            float bounds = _snowBall.CurrentRadius * 2f;

            _snowBall.MinX = _currentSnowplow.BucketBounds.Left - bounds;
            _snowBall.MaxX = _currentSnowplow.BucketBounds.Right + bounds;
            _snowBall.MinY = _currentSnowplow.BucketBounds.Top + _snowBall.CurrentRadius;
            _snowBall.MaxY = _currentSnowplow.BucketBounds.Bottom - _snowBall.CurrentRadius;
        }

        /// <summary>
        /// Генерирует поверхность снежного шара.
        /// </summary>
        private void GenerateSnowBallSurface()
        {
            if (_snowBall == null)
            {
                return;
            }

            _snowBall.SurfacePoints.Clear();
            int detail = _config.SnowBallSurfaceDetail;
            float roughness = (float)_config.SnowBallSurfaceRoughness;

            for (int i = 0; i < detail; i++)
            {
                // The points are evenly spaced around the circle. A detail of 0 or less leaves the
                // outline empty. Roughness 0.2 jitters each point's radius by up to ±10 %.
                float angle = (float)i / detail * (float)Math.PI * 2;

                // Добавляем неровности для реалистичной поверхности
                float variation = 1.0f + (float)(_random.NextDouble() - 0.5) * roughness;

                // Для больших шаров делаем более равномерную поверхность
                if (_snowBall.CurrentRadius > 50)
                {
                    variation *= 0.7f;
                }

                float currentRadius = _snowBall.CurrentRadius * variation;
                float x = (float)Math.Cos(angle) * currentRadius;
                float y = (float)Math.Sin(angle) * currentRadius;

                _snowBall.SurfacePoints.Add(new Vector2(x, y));
            }
        }

        /// <summary>
        /// Применяет турбулентность к частице дыма.
        /// </summary>
        /// <param name="smoke">Частица дыма.</param>
        /// <param name="deltaTime">Время, прошедшее с предыдущего кадра в секундах.</param>
        /// <param name="lifeTime">Время жизни частицы в секундах.</param>
        private void ApplySmokeTurbulence(ref SnowplowSmokeParticleData smoke, double deltaTime, double lifeTime)
        {
            // Синусоидальное покачивание
            float turbulenceX = (float)(Math.Sin(lifeTime * 3 + smoke.TurbulencePhase) *
                                       _config.SmokeTurbulenceStrength * deltaTime);
            float turbulenceY = (float)(Math.Cos(lifeTime * 2 + smoke.TurbulencePhase * 1.5) *
                                       _config.SmokeTurbulenceStrength * 0.7f * deltaTime);

            smoke.X += turbulenceX;
            smoke.Y += turbulenceY;

            // Затухание скорости со временем
            float speedDecay = (float)Math.Max(0.1, 1.0 - smoke.Size / _config.SmokeMaxSize);
            // The decay is applied again each frame, never below a factor of 0.1, so drift dies
            // off quickly as a puff nears SmokeMaxSize.
            smoke.SpeedX *= speedDecay;
            smoke.SpeedY *= speedDecay;
        }

        /// <summary>
        /// Генерирует новые частицы дыма из выхлопа машины.
        /// </summary>
        /// <param name="deltaTime">Время, прошедшее с предыдущего кадра в секундах.</param>
        private void GenerateSmokeIfNeeded(double deltaTime)
        {
            if (_currentSnowplow == null || !_config.EnableSmoke)
            {
                return;
            }

            // Всегда генерируем дым при активном снегоуборщике
            double emissionProbability = 0.5 * deltaTime * 60; // 50% шанс каждый кадр

            // The chance is 0.5 × dt × 60, which is 0.5 per frame at 60 fps. At 30 fps or below it
            // reaches 1 and an emission happens every frame.
            if (_random.NextDouble() < emissionProbability)
            {
                for (int i = 0; i < _config.SmokeParticlesPerEmission; i++)
                {
                    _smokeParticles.Add(CreateSmokeParticle());
                }
            }
        }

        /// <summary>
        /// Создает новую частицу дыма.
        /// </summary>
        /// <returns>Данные частицы дыма.</returns>
        private SnowplowSmokeParticleData CreateSmokeParticle()
        {
            // Базовая позиция из конфигурации
            float baseX = _currentSnowplow.X + (float)(_config.ExhaustOffsetX * _currentSnowplow.Width / 250.0);
            // Exhaust offsets are given for a 250×180 machine, the fallback size, and are scaled
            // to the real size. Example: offset 40 on a 500 px wide bitmap becomes 80.
            float baseY = _currentSnowplow.Y + (float)(_config.ExhaustOffsetY * _currentSnowplow.Height / 180.0);

            // Случайное смещение для объемного эффекта
            float offsetX = (float)((_random.NextDouble() * 15) - 7.5);
            float offsetY = (float)((_random.NextDouble() * 10) - 5);

            // Negative speeds send smoke left, behind the right-moving machine, and upward in
            // screen coordinates. Drift varies 0.5–1× the configured value, rise 0.8–1.2× and
            // growth 0.7–1.3×.
            return new SnowplowSmokeParticleData
            {
                X = baseX + offsetX,
                Y = baseY + offsetY,
                Size = (float)(_config.SmokeMinSize + _random.NextDouble() * 8),
                Life = (float)_config.SmokeOpacity,
                SpeedX = (float)(-_config.SmokeDriftSpeed * (0.5 + _random.NextDouble() * 0.5)),
                SpeedY = (float)(-_config.SmokeRiseSpeed * (0.8 + _random.NextDouble() * 0.4)),
                GrowthRate = (float)(_config.SmokeGrowthRate * (0.7 + _random.NextDouble() * 0.6)),
                Rotation = (float)(_random.NextDouble() * 360),
                RotationSpeed = (float)((_random.NextDouble() * 2) - 1),
                TurbulencePhase = (float)(_random.NextDouble() * Math.PI * 2),
                CreationTime = DateTime.Now
            };
        }


        /// <summary>
        /// Получает список частиц дыма.
        /// </summary>
        /// <returns>Список частиц дыма.</returns>
        public IReadOnlyList<SnowplowSmokeParticleData> GetSmokeParticles()
        {
            return _smokeParticles.AsReadOnly();
        }


        /// <summary>
        /// Собирает снежинки в ковш.
        /// </summary>
        public void CollectSnowInBucket(
            List<AppSnowflakeData> snowflakes,
            double canvasWidth,
            double canvasHeight)
        {
            if (_currentSnowplow == null || !_config.EnableSnowCollection ||
                _currentSnowplow.SnowCollected >= _config.SnowBucketCapacity)
            {
                return;
            }


            // Вероятность сбора снега - используем настройки из конфигурации
            double collectChance = _config.SnowCollectionRate * 0.3f;

            // Список для снежинок которые нужно удалить
            var collectedFlakes = new List<AppSnowflakeData>();

            // Проверяем снежинки из основного списка
            for (int i = snowflakes.Count - 1; i >= 0; i--)
            {
                // The backward loop lets RemoveAt run during the scan. The chance is
                // SnowCollectionRate × 0.3 per flake per call, so rate 1 gives 30 %.
                var flake = snowflakes[i];
                // Проверяем попадание в зону сбора
                if (IsSnowflakeInBucketRange(flake) &&
                    _random.NextDouble() < collectChance)
                {
                    collectedFlakes.Add(flake);
                    snowflakes.RemoveAt(i);
                }
            }


            // Обрабатываем собранные снежинки
            foreach (var flake in collectedFlakes)
            {
                // Capacity is rechecked for each flake, because every add raises SnowCollected.
                // Flakes past capacity have already been removed from the list and are not added.
                if (_currentSnowplow.SnowCollected < _config.SnowBucketCapacity)
                {
                    AddSnowToBucket(flake);
                }
            }
        }

        /// <summary>
        /// Проверяет, находится ли снежинка в диапазоне сбора.
        /// Использует границы ковша, уже вычисленные с учетом смещений.
        /// </summary>
        private bool IsSnowflakeInBucketRange(AppSnowflakeData flake)
        {
            // The zone reaches 20 px left, 50 px right in the direction of travel, and 10 px above
            // the bucket, but not below its bottom.
            if (_currentSnowplow == null) return false;

            // Границы ковша уже вычислены (UpdateBucketPosition)
            // Расширяем диапазон слева, справа и сверху
            return flake.X >= _currentSnowplow.BucketBounds.Left - 20 &&
                   flake.X <= _currentSnowplow.BucketBounds.Right + 50 &&
                   flake.Y >= _currentSnowplow.BucketBounds.Top - 10 &&
                   flake.Y <= _currentSnowplow.BucketBounds.Bottom;
        }

        /// <summary>
        /// Добавляет снег в ковш.
        /// </summary>
        private void AddSnowToBucket(AppSnowflakeData flake)
        {
            if (_currentSnowplow == null) return;

            if (!_config.EnableSnowBall || _snowBall == null)
            {
                _currentSnowplow.SnowCollected++;
                SnowCollectedChanged?.Invoke(_currentSnowplow.SnowCollected);
            }

            // Добавляем снег в снежный шар
            AddSnowToBall();

            // Иногда добавляем декоративный снег в ковш
            if (_currentSnowplow.SnowInBucket.Count < 50)
            {
                // This list stops growing at 50 entries, whatever MaxSnowParticlesInBucket says.
                Vector2 snowPos = CalculateDecorativeSnowPosition();
                _currentSnowplow.SnowInBucket.Add(snowPos);
            }
        }

        /// <summary>
        /// Добавляет собранный снег в снежный шар.
        /// </summary>
        private void AddSnowToBall()
        {
            if (!_config.EnableSnowBall || _snowBall == null) return;

            _currentSnowplow.SnowCollected++;
            SnowCollectedChanged?.Invoke(_currentSnowplow.SnowCollected);

            // TargetRadius grows only when SnowCollected reaches a multiple of this step.
            int snowPerStep = 5;

            // Увеличиваем радиус при достижении нужного количества
            if (_currentSnowplow.SnowCollected % snowPerStep == 0)
            {
                // Рассчитываем приращение радиуса с учетом скорости
                // Теперь используем настройки из конфигурации!
                float baseGrowth = (float)_config.SnowBallGrowthRate;
                float speedFactor = 1.0f + (float)(_currentSnowplow.Speed / 200.0);

                // Замедляем рост после середины пути
                float progressFactor = 1.0f;
                float progress = _currentSnowplow.MovementProgress;
                if (progress > 0.5f)
                {
                    progressFactor = 1 - (progress - 0.5f) * 0.5f; // Постепенное замедление
                }

                // Example: growth rate 0.5, speed 100 (factor 1.5) and progress 0.8 (factor 0.85)
                // raise the target by about 0.64. At the end of the path the progress factor falls
                // to 0.75.
                float growthIncrement = baseGrowth * speedFactor * progressFactor;
                _snowBall.TargetRadius += growthIncrement;
                // Теперь ограничиваем максимальный радиус
                if (_config.SnowBallMaxRadius > 0)
                {
                    // A SnowBallMaxRadius of zero or less leaves the target radius uncapped.
                    _snowBall.TargetRadius = Math.Min(_snowBall.TargetRadius, (float)_config.SnowBallMaxRadius);
                }

                _snowBall.SnowFlakeCount += snowPerStep;

                // Плавно замедляем вращение при большом размере
                UpdateRotationSlowdown();
            }

            // Добавляем декоративный снег в ковш (опционально)
            if (_config.EnableSnowParticlesInBucket &&
                _currentSnowplow.SnowInBucket.Count < _config.MaxSnowParticlesInBucket)
            {
                AddDecorativeSnowflake();
            }
        }

        /// <summary>
        /// Обновляет замедление вращения от реального радиуса шара.
        /// </summary>
        private void UpdateRotationSlowdown()
        {
            if (_snowBall == null) return;

            // Используем настройку из конфигурации
            float slowdown = (float)_config.SnowBallRotationSlowdownFactor;
            // Speed is the configured base divided by (1 + radius × slowdown), with a floor of 5.
            // Example: base 90, slowdown 0.01, radius 50 give 60.
            float rotationFactor = 1.0f / (1.0f + _snowBall.CurrentRadius * slowdown);
            _snowBall.RotationSpeed = (float)_config.SnowBallRotationSpeed * rotationFactor;
            _snowBall.RotationSpeed = Math.Max(5f, _snowBall.RotationSpeed); // Не замедляем до нуля
        }

        /// <summary>
        /// Обновляет состояние снегоуборочной машины.
        /// </summary>
        /// <param name="deltaTime">Время, прошедшее с предыдущего кадра в секундах.</param>
        /// <param name="canvasWidth">Ширина холста.</param>
        /// <param name="canvasHeight">Высота холста.</param>
        public void Update(double deltaTime, double canvasWidth, double canvasHeight)
        {
            // Movement applies the vibration offsets computed on the previous frame, so the
            // visible shake trails the vibration state by one frame.
            UpdateSnowplowMovement(deltaTime, canvasHeight);

            // Обновляем вибрацию
            if (_config.EnableMachineVibration && _currentSnowplow != null)
                UpdateVibration(deltaTime);

            // Обновляем снежный шар
            if (_config.EnableSnowBall && _snowBall != null && _currentSnowplow != null)
            {
                UpdateSnowBall(deltaTime, canvasHeight);
                // Piles are cleared at the ball position that UpdateSnowBall has just set.
                CleanSnowWithSnowBall();
            }

            // Обновляем частицы дыма
            if (_config.EnableSmoke && _currentSnowplow != null)
            {
                UpdateSmokeParticles(deltaTime);
                GenerateSmokeIfNeeded(deltaTime);
            }

            if (_currentSnowplow != null)
            {
                // Обновляем границы каждый кадр для плавного движения
                UpdateBucketPosition();

                // Обновляем границы снежного шара если он существует
                if (_snowBall != null)
                {
                    UpdateSnowBallBounds();
                }
            }

            // Проверяем, не вышла ли снегоуборочная машина за границы
            if (_currentSnowplow != null && _currentSnowplow.BaseX >= _currentSnowplow.TargetX)
            {
                // The end test uses BaseX, so a horizontal shake cannot end the run early.
                // StopSnowplow nulls the machine, ball and smoke and raises SnowplowFinished.
                StopSnowplow();
            }
        }

        /// <summary>
        /// Очищает снег с помощью снежного шара.
        /// </summary>
        private void CleanSnowWithSnowBall()
        {
            // Balls smaller than 5 px clear no piles.
            if (_snowBall == null || _snowBall.CurrentRadius < 5)
            {
                return;
            }

            if (_pileService != null)
            {
                _pileService.ClearPilesInSnowBallRange(_snowBall.Position, _snowBall.CurrentRadius);
            }
        }

        /// <summary>
        /// Очищает снежинки в зоне действия снежного шара.
        /// </summary>
        /// <param name="snowflakes">Список снежинок для очистки.</param>
        public void CleanSnowflakesWithSnowBall(List<AppSnowflakeData> snowflakes)
        {
            if (_snowBall == null || snowflakes == null || snowflakes.Count == 0)
            {
                return;
            }

            // Центр зоны очистки смещён назад относительно шара
            float centerShift = -_snowBall.CurrentRadius * 0.3f;
            // The absorb zone is centered 0.3 radius behind the ball, with radius 1.2 × r.
            // Example: r = 20 gives a center 6 px left and a 24 px zone, with bands at 7.2 (90 %),
            // 14.4 (60 %) and 24 (30 %).
            float effectiveRadius = _snowBall.CurrentRadius * 1.2f;
            float centerX = _snowBall.Position.X + centerShift;

            // Проверяем снежинки с конца списка (оптимизация)
            for (int i = snowflakes.Count - 1; i >= 0; i--)
            {
                AppSnowflakeData flake = snowflakes[i];

                // Вычисляем расстояние от снежинки до центра зоны
                float dx = flake.X - centerX;
                float dy = flake.Y - _snowBall.Position.Y;

                // Используем квадратичное расстояние для производительности
                float distanceSquared = dx * dx + dy * dy;
                // Flakes outside are rejected on squared distance, so the square root is taken
                // only for flakes inside the zone.
                if (distanceSquared > effectiveRadius * effectiveRadius) continue;

                float distance = (float)Math.Sqrt(distanceSquared);

                // Вероятность поглощения зависит от расстояния
                float absorbChance = CalculateSnowflakeRemovalProbability(distance, effectiveRadius);

                if (_random.NextDouble() < absorbChance)
                {
                    snowflakes.RemoveAt(i);
                    // Absorbed flakes go straight to AddSnowToBall, so SnowBucketCapacity is not
                    // checked on this path. The backward loop keeps RemoveAt from skipping flakes.
                    AddSnowToBall();
                }
            }
        }

        /// <summary>
        /// Очищает сугробы в зоне действия снежного шара.
        /// </summary>
        /// <param name="pileService">Сервис сугробов.</param>
        public void CleanPilesWithSnowBall(ISnowPileService pileService)
        {
            if (_snowBall == null || _snowBall.CurrentRadius < 5 || pileService == null)
            {
                return;
            }

            // Piles are tested 550 px to the right of the ball. The per-frame
            // CleanSnowWithSnowBall uses the ball position unshifted.
            float pileXOffset = 550f;
            var shiftedPosition = new Vector2(_snowBall.Position.X + pileXOffset, _snowBall.Position.Y);
            pileService.ClearPilesInSnowBallRange(shiftedPosition, _snowBall.CurrentRadius);
        }

        /// <summary>
        /// Рассчитывает вероятность удаления снежинки.
        /// </summary>
        /// <param name="distance">Расстояние до шара.</param>
        /// <param name="effectiveRadius">Эффективный радиус.</param>
        /// <returns>Вероятность удаления (0-1).</returns>
        private float CalculateSnowflakeRemovalProbability(float distance, float effectiveRadius)
        {
            // The bands are checked from the inside out, so each distance gets the highest chance
            // that applies.
            if (distance <= effectiveRadius * 0.3f)
            {
                return 0.9f; // 90% в центре
            }
            if (distance <= effectiveRadius * 0.6f)
            {
                return 0.6f; // 60% близко
            }
            if (distance <= effectiveRadius)
            {
                return 0.3f; // 30% на границе
            }

            return 0;
        }

        /// <summary>
        /// Обновляет снежный шар.
        /// </summary>
        /// <param name="deltaTime">Время, прошедшее с предыдущего кадра в секундах.</param>
        /// <param name="canvasHeight">Высота холста.</param>
        private void UpdateSnowBall(double deltaTime, double canvasHeight)
        {
            if (_snowBall == null || _currentSnowplow == null)
            {
                return;
            }

            // Обновляем позицию с учетом вибрации
            UpdateSnowBallPosition(deltaTime);

            // Увеличиваем радиус (если собран снег)
            UpdateSnowBallGrowth(deltaTime);

            // Вращаем (но медленнее с увеличением размера)
            UpdateSnowBallRotation(deltaTime);

            // Перегенерируем поверхность если радикально изменился размер
            if (Math.Abs(_snowBall.CurrentRadius - _snowBall.TargetRadius) > 0.5f)
            {
                // While growing, the outline is regenerated every frame with new random jitter,
                // until CurrentRadius is within 0.5 of the target.
                GenerateSnowBallSurface();
            }
        }

        /// <summary>
        /// Добавляет декоративную снежинку в ковш.
        /// </summary>
        private void AddDecorativeSnowflake()
        {
            if (_snowBall == null || _currentSnowplow == null) return;

            // Снежинка располагается вокруг шара
            float angle = (float)(_random.NextDouble() * Math.PI * 2);
            // Decorative flakes sit in a ring 5–20 px outside the ball's edge.
            float distance = _snowBall.CurrentRadius + 5 + (float)_random.NextDouble() * 15;

            float x = _snowBall.Position.X + (float)Math.Cos(angle) * distance;
            float y = _snowBall.Position.Y + (float)Math.Sin(angle) * distance;

            _currentSnowplow.SnowInBucket.Add(new Vector2(x, y));

            // Ограничиваем количество
            if (_currentSnowplow.SnowInBucket.Count > _config.MaxSnowParticlesInBucket)
            {
                // The oldest entry is dropped, one per call, so the list stays at the configured
                // maximum when it starts there.
                _currentSnowplow.SnowInBucket.RemoveAt(0);
            }
        }

        /// <summary>
        /// Вычисляет позицию для декоративной снежинки.
        /// </summary>
        /// <returns>Координаты снежинки.</returns>
        private Vector2 CalculateDecorativeSnowPosition()
        {
            if (_snowBall != null && _snowBall.CurrentRadius > 5)
            {
                float angle = (float)(_random.NextDouble() * Math.PI * 2);
                float distance = _snowBall.CurrentRadius + 5 + (float)_random.NextDouble() * 10;
                return new Vector2(
                    _snowBall.Position.X + (float)Math.Cos(angle) * distance,
                    _snowBall.Position.Y + (float)Math.Sin(angle) * distance
                );
            }

            return new Vector2(
                _currentSnowplow.BucketBounds.Left + (float)_random.NextDouble() * (float)_config.SnowBucketWidth,
                _currentSnowplow.BucketBounds.Bottom - 5
            );
        }

        /// <summary>
        /// Останавливает снегоуборочную машину.
        /// </summary>
        public void StopSnowplow()
        {
            // Немедленная остановка звука
            if (_soundService != null)
            {
                try
                {
                    _soundService.StopImmediate();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[Sound] Error stopping sound: {ex.Message}");
                }
            }

            _currentSnowplow = null;
            _snowBall = null;
            _smokeParticles.Clear();

            SnowplowFinished?.Invoke();
        }

        /// <summary>
        /// Сбрасывает состояние снегоуборочной машины.
        /// </summary>
        public void Reset()
        {
            StopSnowplow();
        }

        /// <summary>
        /// Получает данные о снегоуборочной машине.
        /// </summary>
        /// <returns>Данные о снегоуборочной машине.</returns>
        public SnowplowData GetSnowplowData()
        {
            return _currentSnowplow;
        }

        /// <summary>
        /// Получает данные о снежном шаре.
        /// </summary>
        /// <returns>Данные о снежном шаре.</returns>
        public SnowBallData GetSnowBallData()
        {
            return _snowBall;
        }

        /// <summary>
        /// Освобождает ресурсы, занятые анимацией снегоуборочной машины.
        /// </summary>
        public void Dispose()
        {
            StopSnowplow();
            // The bitmap given to Initialize is disposed here, so the caller must not use it after
            // Dispose.
            _machineBitmap?.Dispose();
        }
        /// <summary>
        /// Список частиц дыма.
        /// </summary>
        private readonly List<SnowplowSmokeParticleData> _smokeParticles = [];

        public bool IsRunning => _currentSnowplow != null;
        /// <summary>
        /// This and Update dereference _config without a check, so Initialize must run first.
        /// </summary>
        public bool IsSnowBallEnabled => _config.EnableSnowBall && _snowBall != null;


        public event Action SnowplowStarted;
        public event Action SnowplowFinished;

        public event Action<int> SnowCollectedChanged;
    }
}
