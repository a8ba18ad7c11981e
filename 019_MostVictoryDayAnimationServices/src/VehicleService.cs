using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Most.VictoryDayAnimation.Config;
using Most.VictoryDayAnimation.Services.Core.Interfaces;
using Most.VictoryDayAnimation.Services.Core.DTO;
using SkiaSharp;

namespace Most.VictoryDayAnimation.Services
{
    /// <summary>
    /// Сервис для управления анимацией колонны техники с дымом: ведущая машина с флагом + ведомые машины без флага.
    /// Использует SkiaSharp для рендеринга.
    /// </summary>
    public class VehicleService : IVehicleService, IDisposable
    {
        private AnimationConfig _config;

        // Изображения
        private SKBitmap _leaderBitmap;
        private SKBitmap _followerBitmap;
        private SKBitmap _flagBitmap;
        // Звук
        private readonly ISoundService _soundService;
        
        // Данные анимации колонны
        private VehicleData _leaderVehicle;
        /// <summary>
        /// Holds every vehicle that is drawn and emits smoke. The leader is in it too, so this list
        /// and _leaderVehicle are always set and cleared together.
        /// </summary>
        private readonly System.Collections.Generic.List<VehicleData> _allVehicles = new System.Collections.Generic.List<VehicleData>();
        
        // Дым
        private readonly System.Collections.Generic.List<SmokeParticleData> _smokeParticles = new System.Collections.Generic.List<SmokeParticleData>();
private bool _isSoundPreloaded;
        
        // Для флага
        private float _flagWaveTime;
        
        // Размеры после масштабирования
        private float _leaderWidth, _leaderHeight;
        private float _followerWidth, _followerHeight;
        /// <summary>
        /// Equals VerticalOffset minus a per-type base (10 for tanks, 100 for ships). It is set on
        /// each start and reused every frame to place the column vertically.
        /// </summary>
        private float _fixedVerticalOffset;
        
        // Константы для колонны
        private const float LEADER_FOLLOW_DISTANCE = 250f; // Фиксированная дистанция между машинами
        private const float ROW_SPACING = 220f; // Расстояние по горизонтали между рядами (увеличено для широкой техники)
        private const float COLUMN_VERTICAL_OFFSET = 70f; // Вертикальное смещение между колоннами (увеличено)
        
        // Делегат для получения эффективной громкости
        private Func<double> _getEffectiveVolume;
        
        // Для случайных чисел
        private readonly Random _random = new Random();

        /// <summary>
        /// Флаг, указывающий, запущена ли анимация колонны
        /// </summary>
        public bool IsRunning => _leaderVehicle != null;

        /// <summary>
        /// Событие, вызываемое при начале движения колонны
        /// </summary>
        public event Action VehicleStarted;

        /// <summary>
        /// Событие, вызываемое при окончании движения колонны
        /// </summary>
        public event Action VehicleFinished;

        /// <summary>
        /// Устанавливает поставщик громкости
        /// </summary>
        public void SetVolumeProvider(Func<double> volumeProvider)
        {
            _getEffectiveVolume = volumeProvider;
        }

        /// <summary>
        /// Инициализирует сервис с конфигурацией и изображением колонны
        /// </summary>
        public VehicleService(ISoundService soundService = null)
        {
            _soundService = soundService;
        }

        /// <summary>
        /// Must run before any other member that reads _config. The sizes are set first because
        /// LoadBitmaps scales the images to them.
        /// </summary>
        public void Initialize(AnimationConfig config, SKBitmap vehicleBitmap)
        {
            _config = config;

            // Вычисляем размеры в зависимости от ТИПА ТЕХНИКИ
            if (_config.VehicleType == VehicleTypeEnum.Tank)
            {
                _leaderWidth = (float)_config.LeaderWidth;
                _leaderHeight = (float)_config.LeaderHeight;
                _followerWidth = (float)_config.FollowerWidth;
                _followerHeight = (float)_config.FollowerHeight;
            }
            else // VehicleType.Ship
            {
                _leaderWidth = (float)_config.ShipLeaderWidth;
                _leaderHeight = (float)_config.ShipLeaderHeight;
            }

            // Загружаем изображения техники в зависимости от типа
            LoadBitmaps();

            // Загружаем изображение флага
            LoadFlagImage();
        }
        
        /// <summary>
        /// Загружает изображения техники с правильными размерами
        /// </summary>
        private void LoadBitmaps()
        {
            string leaderPath;
            string followerPath;

            if (_config.VehicleType == VehicleTypeEnum.Tank)
            {
                leaderPath = _config.TankImagePath;
                followerPath = _config.TankFollowerImagePath;
            }
            else // VehicleType.Ship
            {
                leaderPath = _config.ShipImagePath;
                followerPath = _config.ShipFollowerImagePath;
            }

            // Images are resized to exactly the configured width and height, so no scaling is
            // needed when drawing. An image that fails to load is replaced by a gray placeholder
            // of the same size.
            _leaderBitmap = LoadScaledBitmap(leaderPath, (int)_leaderWidth, (int)_leaderHeight);
            _followerBitmap = LoadScaledBitmap(followerPath, (int)_followerWidth, (int)_followerHeight);

            // Fallback если не загрузилось
            if (_leaderBitmap == null)
            {
                _leaderBitmap = CreateFallbackMachineBitmap((int)_leaderWidth, (int)_leaderHeight);
            }
            if (_followerBitmap == null)
            {
                _followerBitmap = CreateFallbackMachineBitmap((int)_followerWidth, (int)_followerHeight);
            }
        }
        
        /// <summary>
        /// Returns null instead of throwing when the resource is missing, cannot be decoded or any
        /// exception occurs. The path must be an absolute URI.
        /// </summary>
        private SKBitmap LoadScaledBitmap(string path, int targetWidth, int targetHeight)
        {
            try
            {
                var uri = new Uri(path, UriKind.Absolute);
                var streamInfo = Application.GetResourceStream(uri);
                
                if (streamInfo == null)
                    return null;
                
                using (var memoryStream = new MemoryStream())
                {
                    streamInfo.Stream.CopyTo(memoryStream);
                    // Rewind after the copy, because decoding starts at the current position,
                    // which is the end of the data.
                    memoryStream.Position = 0;
                    
                    var originalBitmap = SKBitmap.Decode(memoryStream);
                    if (originalBitmap == null)
                        return null;
                    
                    // Масштабируем до нужного размера
                    var samplingOptions = new SKSamplingOptions(SKCubicResampler.Mitchell);
                    // Mitchell cubic resampling. The aspect ratio is not kept: the image is
                    // stretched to fill the target box.
                    return originalBitmap.Resize(new SKImageInfo(targetWidth, targetHeight), samplingOptions);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        
        /// <summary>
        /// Dark gray block with a black barrel near the right edge, and two wheels at a quarter and
        /// at three quarters of the width, centred 30 px above the bottom.
        /// </summary>
        private SKBitmap CreateFallbackMachineBitmap(int width, int height)
        {
            // Создаем простое серое изображение (без эмодзи)
            var bitmap = new SKBitmap(width, height, false);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { Color = SKColors.DarkGray })
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawRect(0, 0, width, height, paint);
                
                // Простые элементы
                paint.Color = SKColors.Black;
                canvas.DrawRect(width - 50, height / 3, 40, height / 2, paint); // Дуло
                canvas.DrawCircle(width / 4, height - 30, 20, paint); // Колеса
                canvas.DrawCircle(width * 3 / 4, height - 30, 20, paint);
            }
            return bitmap;
        }
        
        /// <summary>
        /// The image is loaded through WPF and re-encoded as PNG so SkiaSharp can decode it. Paths
        /// are tried in order, and the first one that gets through without an exception ends the
        /// loop.
        /// </summary>
        private void LoadFlagImage()
        {
            // Путь к флагу из ресурсов Images (flag только Znamya)
            var flagPaths = new[]
            {
                "pack://application:,,,/Most.VictoryDayAnimation;component/Images/znamya.png"
            };

            foreach (string path in flagPaths)
            {
                try
                {
                    // Загружаем изображение через WPF
                    var bitmapImage = new BitmapImage(new Uri(path, UriKind.Absolute));
                    
                    // Конвертируем в SKBitmap (через PNG)
                    using (var memoryStream = new MemoryStream())
                    {
                        var encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                        encoder.Save(memoryStream);
                        memoryStream.Position = 0;
                        _flagBitmap = SKBitmap.Decode(memoryStream);
                        return; // Успешно загрузили
                    }
                }
                catch
                {
                    // Пробуем следующий путь
                }
            }

            // Если не удалось загрузить, создаем пустой флаг
            CreateFallbackFlagImage();
        }
        
        private void CreateFallbackFlagImage()
        {
            // 64x48 transparent bitmap with a red rectangle inset 4 px on every side, used when no
            // flag image could be loaded.
            _flagBitmap = new SKBitmap(64, 48, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (var canvas = new SKCanvas(_flagBitmap))
            {
                canvas.Clear(SKColors.Transparent);
                using (var paint = new SKPaint { Color = new SKColor(255, 0, 0), IsAntialias = true })
                {
                    canvas.DrawRect(4, 4, 56, 40, paint);
                }
            }
        }


/// <summary>
/// Предзагружает звук колонны для мгновенного старта при 9 мая.
/// </summary>
public void EnsureSoundIsLoaded()
{
    // Needs Initialize first, because _config picks the sound path. The method returns at once
    // while the load runs in the background. The flag is set only when a load completes with true,
    // so every call made before that starts another load.
    if (_isSoundPreloaded || _soundService == null)
        return;

    // Запускаем загрузку в фоне без ожидания
    Task.Run(async () =>
    {
        try
        {
            var path = _config.VehicleType == VehicleTypeEnum.Tank 
                ? _config.TankSoundPath 
                : _config.ShipSoundPath;
            
            _isSoundPreloaded = await _soundService.LoadAsync(path);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[VehicleService] Sound preload error: {ex.Message}");
        }
    });
}



        /// <summary>
        /// Запускает движение колонны техники
        /// </summary>
        public async void StartVehicle(double canvasWidth, double canvasHeight)
        {
            // Принудительно останавливаем предыдущую анимацию полностью (с очисткой состояния)
            StopVehicle();
            
            // Загружаем и проигрываем звук
            bool soundLoaded = false;
            // The previous column is stopped before this await, so nothing from it is drawn or
            // heard while the new sound loads. A failed load only skips playback; the column still
            // runs.
            if (_soundService != null && _config.EnableSound)
            {
                try
                {
                    string soundPath = _config.VehicleType == VehicleTypeEnum.Tank 
                        ? _config.TankSoundPath 
                        : _config.ShipSoundPath;
                    soundLoaded = await _soundService.LoadAsync(soundPath);
                    }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[Sound] Error loading sound: {ex.Message}");
                }
            }

            // Начинаем за экраном слева, чтобы техника была невидима в момент старта
            float startX;
            float baseVerticalOffset;
            // Both start positions lie past the left edge so the vehicle enters from off screen.
            // Ships start further left (-800 vs -500).
            if (_config.VehicleType == VehicleTypeEnum.Tank)
            {
                startX = -500f; // За экраном слева
                baseVerticalOffset = 10;
            }
            else
            {
                startX = -800f; // За экраном слева
                baseVerticalOffset = 100;
            }

            // Конечная точка за экраном справа
            float endX = (float)canvasWidth + 400;
            
            // Вычисляем расстояние, которое нужно пройти по горизонтали
            float totalDistance = Math.Abs(endX - startX);
            
            // Скорость: танки проходят весь путь за 32 секунды, корабли за 40 секунд
            float speed = totalDistance / (_config.VehicleType == VehicleTypeEnum.Tank ? 32f : 40f);

            // Ограничиваем скорость диапазоном из конфигурации
            float minSpeed = (float)(_config.MachineSpeed * 100.0);
            float maxSpeed = (float)(_config.MachineSpeed * 400.0);
            // The trip takes 32 s for tanks and 40 s for ships, and the speed is then clamped to
            // MachineSpeed x 100..400 px/s. Example: tank, width 1920: endX 2320, distance 2820,
            // 2820 / 32 = 88.1 px/s. With MachineSpeed 1.0 this is raised to 100, so the trip
            // takes 28.2 s.
            speed = Math.Max(minSpeed, Math.Min(maxSpeed, (float)speed));
            // Y is the top edge of the leader bitmap, and the renderer draws downward from it.
            // Example: tank, height 1080, MachineVerticalOffset 50, leader height 200,
            // VerticalOffset 30: offset 30 - 10 = 20, Y = 1080 - 50 - 100 - 20 = 910.
            _fixedVerticalOffset = (float)_config.VerticalOffset - baseVerticalOffset;
            
            // Вычисляем Y координату для ведущей машины
            float leaderBaseY = (float)(canvasHeight - _config.MachineVerticalOffset - _leaderHeight / 2 - _fixedVerticalOffset);

           // The formation is built only after the sound load finishes, so movement and StartTime
           // begin once loading is done.
           CreateVehicleFormation(startX, endX, speed, leaderBaseY);

            // Сбрасываем время флага
            _flagWaveTime = 0;

            // Запускаем звук только если он загружен
            if (_soundService != null && _config.EnableSound && soundLoaded)
            {
                try
                {
                   _ = PlayVehicleSound(canvasWidth);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[Sound] Error playing: {ex.Message}");
                }
            }


            VehicleStarted?.Invoke();
        }
        
        /// <summary>
        /// Немедленно останавливает анимацию и звук
        /// </summary>
        public void StopVehicleImmediate()
        {
            // Немедленно останавливаем звук
            if (_soundService != null)
            {
                try
                {
                    // Unlike StopVehicle, this cuts the sound without a fade. State is cleared the
                    // same way, and VehicleFinished is still raised.
                    _soundService.StopImmediate();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[Sound] Error stopping sound immediate: {ex.Message}");
                }
            }
            
            // Очищаем все транспортные средства
            _allVehicles.Clear();
            _leaderVehicle = null;
            _smokeParticles.Clear();
            
            VehicleFinished?.Invoke();
        }

        /// <summary>
        /// Создает колонну из ведущей и ведомых машин
        /// </summary>
        private void CreateVehicleFormation(float startX, float endX, float speed, float leaderBaseY)
        {
            // Replaces any previous formation. Only the leader is created here, and it carries the
            // flag and the smoke.
            _allVehicles.Clear();
            
            // Создаем ведущую машину (всегда одна, в центре)
            _leaderVehicle = new VehicleData
            {
                X = startX,
                TargetX = endX,
                Y = leaderBaseY,
                BaseY = leaderBaseY,
                Speed = speed,
                Width = _leaderWidth,
                Height = _leaderHeight,
                StartTime = DateTime.Now,
                MovementProgress = 0,
                BaseX = startX,
                TravelDistance = Math.Abs(endX - startX),
                
                IsLeader = true,
                HasFlag = true,
                HasSmoke = true,
                RowIndex = 0,
                ColumnIndex = 0,
                RelativeOffsetX = 0,
                RelativeOffsetY = 0,
                
                // Дефолтные значения для флага
                FlagOffsetX = 0,
                FlagOffsetY = 0,
                FlagWidth = 80,
                FlagHeight = 50
            };
            
            // Устанавливаем флаг в зависимости от типа техники
            if (_config.VehicleType == VehicleTypeEnum.Tank)
            {
                // Flag placement and size come from the per-type config and replace the defaults
                // above.
                _leaderVehicle.FlagOffsetX = (float)_config.TankFlagOffsetX;
                _leaderVehicle.FlagOffsetY = (float)_config.TankFlagOffsetY;
                _leaderVehicle.FlagWidth = (float)_config.TankFlagWidth;
                _leaderVehicle.FlagHeight = (float)_config.TankFlagHeight;
            }
            else // VehicleType.Ship
            {
                _leaderVehicle.FlagOffsetX = (float)_config.ShipFlagOffsetX;
                _leaderVehicle.FlagOffsetY = (float)_config.ShipFlagOffsetY;
                _leaderVehicle.FlagWidth = (float)_config.ShipFlagWidth;
                _leaderVehicle.FlagHeight = (float)_config.ShipFlagHeight;
            }
            
            _allVehicles.Add(_leaderVehicle);
        }

        /// <summary>
        /// Воспроизводит звук двигателя колонны танков/кораблей с плавным затуханием
        /// </summary>
        private async Task PlayVehicleSound(double canvasWidth)
        {
            try
            {
                if (_soundService == null || _config == null)
                    return;

                // Duration is at least 1 s, the percent is clamped to 0..100, and the fade is at
                // least 0.5 s. Example: 10 s at 30% gives a 3 s fade after 7 s of full playback.
                // At 0% the fade is still 0.5 s.
                double totalSoundDuration = Math.Max(1.0, _config.VehicleTypeSoundDurationSeconds);
                double fadeOutPercent = Math.Min(100.0, Math.Max(0.0, _config.SoundFadeOutPercent));
                double fadeOutDuration = Math.Max(0.5, (totalSoundDuration * fadeOutPercent) / 100.0);
                
                // Получаем эффективную громкость из делегата
                double effectiveVolume = _getEffectiveVolume?.Invoke() ?? _config.SoundVolume;
                
                // Запускаем воспроизведение
                _soundService.PlayWithFade(effectiveVolume, 1.0);

                // Ждем, пока минус fadeOutDuration
                double mainPlaybackDuration = totalSoundDuration - fadeOutDuration;
                
                // When the fade covers the whole duration, this method schedules no fade-out at
                // all.
                if (mainPlaybackDuration > 0)
                {
                    try
                    {
                        await Task.Delay(TimeSpan.FromSeconds(mainPlaybackDuration));
                        
                        // Fade only if the column is still running. A stop during the delay has
                        // already faded or cut the sound.
                        if (_leaderVehicle != null)
                        {
                               _soundService.StopWithFade(fadeOutDuration);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        // Отменяется при остановке
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[Sound] Error in PlayVehicleSound: {ex.Message}");
            }
        }

        /// <summary>
        /// Обновляет позиции всех машин в колонне
        /// </summary>
        private void UpdateAllVehiclesMovement(double deltaTime, double canvasHeight)
        {
            if (_leaderVehicle == null)
                return;
            
            // Лидер движется как обычно
            _leaderVehicle.BaseX += _leaderVehicle.Speed * (float)deltaTime;
            // Recomputed every frame from canvasHeight, so resizing the window moves the running
            // column vertically.
            float newLeaderBaseY = (float)(canvasHeight - _config.MachineVerticalOffset - _leaderHeight / 2 - _fixedVerticalOffset);
            _leaderVehicle.BaseY = newLeaderBaseY;
            
            // Progress runs from x = -300 to TargetX and is clamped to 0..1, so it stays 0 until
            // BaseX passes -300.
            float totalDist = _leaderVehicle.TargetX - (-300f);
            float traveledDist = _leaderVehicle.BaseX - (-300f);
            _leaderVehicle.MovementProgress = Math.Min(1, Math.Max(0, traveledDist / totalDist));
            
            // Применяем вибрацию для лидера
            _leaderVehicle.Y = _leaderVehicle.BaseY + _leaderVehicle.VibrationOffsetY;
            // X and Y are the drawn positions: the base position plus vibration. The end check in
            // Update uses BaseX, so vibration never triggers it.
            _leaderVehicle.X = _leaderVehicle.BaseX + _leaderVehicle.VibrationOffsetX;
            
            // Обновляем фазу флага
            _flagWaveTime += (float)deltaTime;
            // The phase advances 8 units per second of animation time and starts at 0 on each run.
            _leaderVehicle.FlagWavePhase = _flagWaveTime * 8.0f;
            
            // Ведомые машины следуют за лидером с сохранением строя
            foreach (var vehicle in _allVehicles)
            {
                // Non-leaders are placed from the leader's base position every frame by their
                // fixed relative offsets, so the formation never drifts.
                if (!vehicle.IsLeader)
                {
                    // Сохраняем относительные позиции
                    vehicle.BaseX = _leaderVehicle.BaseX + vehicle.RelativeOffsetX;
                    vehicle.BaseY = _leaderVehicle.BaseY + vehicle.RelativeOffsetY;
                    vehicle.TargetX = _leaderVehicle.TargetX + vehicle.RelativeOffsetX;
                    
                    // Применяем вибрацию
                    vehicle.X = vehicle.BaseX + vehicle.VibrationOffsetX;
                    vehicle.Y = vehicle.BaseY + vehicle.VibrationOffsetY;
                    vehicle.MovementProgress = _leaderVehicle.MovementProgress;
                }
            }
        }

        /// <summary>
        /// Обновляет частицы дыма
        /// </summary>
        private void UpdateSmokeParticles(double deltaTime)
        {
            // Iterating backwards lets RemoveAt drop a particle without skipping the one after it.
            for (int i = _smokeParticles.Count - 1; i >= 0; i--)
            {
                var smoke = _smokeParticles[i];
                var lifeTime = (DateTime.Now - smoke.CreationTime).TotalSeconds;

                // Двигаем дымовку по воздуху
                smoke.X += smoke.SpeedX * (float)deltaTime;
                smoke.Y += smoke.SpeedY * (float)deltaTime;
                
                // Увеличиваем размер
                smoke.Size += smoke.GrowthRate * (float)deltaTime;
                
                // Уменьшаем прозрачность (исчезновение)
                smoke.Life -= (float)(_config.SmokeFadeRate * deltaTime);

                // Вращение дымка
                smoke.Rotation += smoke.RotationSpeed * (float)deltaTime;

                // Турбулентность дыма (если включена)
                if (_config.EnableSmokeTurbulence)
                {
                    ApplySmokeTurbulence(ref smoke, deltaTime, lifeTime);
                }

                // Удаляем исчезнувшие частицы
                if (smoke.Life <= 0 || smoke.Size > _config.SmokeMaxSize * 1.5)
                {
                    // A particle is removed once it has faded out or grown past 1.5 x
                    // SmokeMaxSize, whichever comes first.
                    _smokeParticles.RemoveAt(i);
                }
                else
                {
                    // The particle was changed through a local copy and is written back at the
                    // same index.
                    _smokeParticles[i] = smoke;
                }
            }
        }

        /// <summary>
        /// Применяет турбулентность к дыму
        /// </summary>
        private void ApplySmokeTurbulence(ref SmokeParticleData smoke, double deltaTime, double lifeTime)
        {
            // The sway follows sine and cosine of the particle's age plus its own phase, so
            // particles move differently. Vertical sway is 70% of the horizontal strength.
            float turbulenceX = (float)(Math.Sin(lifeTime * 3.0 + smoke.TurbulencePhase) * 
                _config.SmokeTurbulenceStrength * deltaTime);
            float turbulenceY = (float)(Math.Cos(lifeTime * 2.0 + smoke.TurbulencePhase * 1.5) * 
                _config.SmokeTurbulenceStrength * 0.7 * deltaTime);

            smoke.X += turbulenceX;
            smoke.Y += turbulenceY;

            // Applied every frame, so speeds decay multiplicatively. A particle at half of
            // SmokeMaxSize loses half its speed each frame, and from 90% of SmokeMaxSize upward
            // the factor stays at 0.1.
            float slowdown = (float)Math.Max(0.1, 1.0 - (smoke.Size / _config.SmokeMaxSize));
            smoke.SpeedX *= slowdown;
            smoke.SpeedY *= slowdown;
        }

        /// <summary>
        /// Генерирует новый дым если нужно
        /// </summary>
        private void GenerateSmokeIfNeeded(double deltaTime)
        {
            if (_leaderVehicle == null || !_config.EnableSmoke)
                return;

            // Генерируем дым с определенной вероятностью
            if (_random.NextDouble() < 0.5 * deltaTime * 60)
            {
                // An emission happens with probability 0.5 x deltaTime x 60, which is 0.5 per
                // frame at 60 fps, or about 30 emissions per second. At 30 fps or slower every
                // frame emits, capped at one emission per frame.
                foreach (var vehicle in _allVehicles)
                {
                    if (vehicle.HasSmoke)
                    {
                        // Each emission adds SmokeParticlesPerEmission particles for every vehicle
                        // that has smoke.
                        for (int i = 0; i < _config.SmokeParticlesPerEmission; i++)
                        {
                            var smoke = CreateSmokeParticle(vehicle);
                            _smokeParticles.Add(smoke);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Создает новую частицу дыма исходящую Из выхлопной трубы вездехода
        /// </summary>
        private SmokeParticleData CreateSmokeParticle(VehicleData vehicle)
        {
            float offsetX, offsetY;
            
            if (vehicle.IsLeader)
            {
                // Используем Offset из конфига в зависимости от типа техники
                if (_config.VehicleType == VehicleTypeEnum.Tank)
                {
                    offsetX = (float)_config.ExhaustOffsetX;
                    offsetY = (float)_config.ExhaustOffsetY;
                }
                else // VehicleType.Ship
                {
                    offsetX = (float)_config.ShipExhaustOffsetX;
                    offsetY = (float)_config.ShipExhaustOffsetY;
                }
            }
            else
            {
                // Ведомые машины используют смещение из конфига для ведомых
                offsetX = (float)_config.FollowerExhaustOffsetX;
                offsetY = (float)_config.FollowerExhaustOffsetY;
            }
            
            // Позиция дыма рядом с выхлопной трубой (с учетом масштабирования)
            float posX = vehicle.X + offsetX * vehicle.Width / _leaderWidth;
            float posY = vehicle.Y + offsetY * vehicle.Height / _leaderHeight;

            // Добавляем случайность к начальной позиции
            float randomOffsetX = (float)(_random.NextDouble() * 15 - 7.5);
            float randomOffsetY = (float)(_random.NextDouble() * 10 - 5);

            // Negative SpeedX drifts smoke left, behind the rightward motion, at 50–100% of the
            // drift speed. Negative SpeedY makes it rise at 80–120% of the rise speed. Growth is
            // 70–130% of the configured rate.
            return new SmokeParticleData
            {
                X = posX + randomOffsetX,
                Y = posY + randomOffsetY,
                Size = (float)(_config.SmokeMinSize + _random.NextDouble() * 8),
                Life = (float)(_config.SmokeOpacity),
                SpeedX = (float)(-_config.SmokeDriftSpeed * (0.5 + _random.NextDouble() * 0.5)),
                SpeedY = (float)(-_config.SmokeRiseSpeed * (0.8 + _random.NextDouble() * 0.4)),
                GrowthRate = (float)(_config.SmokeGrowthRate * (0.7 + _random.NextDouble() * 0.6)),
                Rotation = (float)(_random.NextDouble() * 360),
                RotationSpeed = (float)(_random.NextDouble() * 2 - 1),
                TurbulencePhase = (float)(_random.NextDouble() * Math.PI * 2),
                CreationTime = DateTime.Now
            };
        }

        /// <summary>
        /// Получает коллекцию частиц дыма для рендеринга
        /// </summary>
        public IReadOnlyList<SmokeParticleData> GetSmokeParticles()
        {
            // This is a read-only view over the live list, so it reflects later updates and
            // clears.
            return _smokeParticles.AsReadOnly();
        }

        /// <summary>
        /// Обновляет состояние транспортного средства
        /// </summary>
        public void Update(double deltaTime, double canvasWidth, double canvasHeight)
        {
            if (_leaderVehicle == null)
                return;

            // Обновляем движение
            UpdateAllVehiclesMovement(deltaTime, canvasHeight);

            // Обновляем частицы дыма
            if (_config.EnableSmoke)
            {
                // Existing particles are aged before new ones are added, so fresh particles first
                // move on the next frame.
                UpdateSmokeParticles(deltaTime);
                GenerateSmokeIfNeeded(deltaTime);
            }

            // Проверяем, не достигли ли цели
            if (_leaderVehicle.BaseX >= _leaderVehicle.TargetX)
            {
                // Reaching TargetX ends the run: the sound fades over 2 s, vehicles and smoke are
                // cleared, and VehicleFinished is raised.
                StopVehicle();
            }
        }

        /// <summary>
        /// Останавливает движение колонны
        /// </summary>
        public void StopVehicle()
        {
            // Плавно останавливаем звук
            if (_soundService != null)
            {
                try
                {
    _soundService.StopWithFade(2.0);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[Sound] Error stopping sound: {ex.Message}");
                }
            }

            // StartVehicle, Reset and Dispose also call this, so VehicleFinished is raised even
            // when no column was running.
            _allVehicles.Clear();
            _leaderVehicle = null;
            _smokeParticles.Clear();

            VehicleFinished?.Invoke();
        }

        /// <summary>
        /// Сбрасывает состояние сервиса
        /// </summary>
        public void Reset()
        {
            StopVehicle();
        }

        /// <summary>
        /// Получает всю колонну для рендеринга
        /// </summary>
        public IReadOnlyList<VehicleData> GetAllVehicles()
        {
            return _allVehicles.AsReadOnly();
        }
        
        /// <summary>
        /// Получает ведущую машину (для совместимости)
        /// </summary>
        public VehicleData GetLeaderVehicle()
        {
            return _leaderVehicle;
        }

        /// <summary>
        /// Получает изображение флага для рендеринга
        /// </summary>
        public SKBitmap GetFlagBitmap()
        {
            return _flagBitmap;
        }

        /// <summary>
        /// Получает изображение ведущей машины
        /// </summary>
        public SKBitmap GetLeaderBitmap()
        {
            return _leaderBitmap;
        }

        /// <summary>
        /// Получает изображение ведомой машины
        /// </summary>
        public SKBitmap GetFollowerBitmap()
        {
            return _followerBitmap;
        }

        /// <summary>
        /// Освобождает ресурсы
        /// </summary>
        public void Dispose()
        {
            StopVehicle();
            // These are the same instances the getters return, so anything drawing them must stop
            // before Dispose.
            _leaderBitmap?.Dispose();
            _followerBitmap?.Dispose();
            _flagBitmap?.Dispose();
        }
    }


}
