/*
 * Shows a Skia-drawn vehicle animation inside a WPF panel and advances it once per WPF frame. The
 * constructor builds the sound service, renderer and engine, and picks tank or ship images from
 * the config. It loads them scaled, drawing replacements when loading fails, hands them to the
 * engine and renderer, and starts loading the matching sound in the background. StartAsync puts an
 * SKElement into the host panel and hooks CompositionTarget.Rendering. Each tick advances the view
 * model and invalidates the element, whose paint handler passes the view model's vehicles and
 * smoke to the renderer. StopAsync or StopImmediateAsync undo this and allow a later StartAsync,
 * and Dispose releases the owned objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Most.VictoryDayAnimation.Config;
using Most.VictoryDayAnimation.Services.Core.Interfaces;
using Most.VictoryDayAnimation.Services.Engine;
using Most.VictoryDayAnimation.Services.Rendering;
using Most.VictoryDayAnimation.Services.Sound;
using Most.VictoryDayAnimation.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;

namespace Most.VictoryDayAnimation.Services
{
    public class AnimationService : IAnimationService, IDisposable
    {
        private Panel _hostPanel;
        private bool _isDisposed;
        private SKElement _skiaElement;
        private DateTime _lastUpdateTime;
        private readonly ISkRenderer _renderer;
        private readonly AnimationConfig _config;
        private readonly ISoundService _soundService;
        private readonly IAnimationEngine _engine;
        private CancellationTokenSource _animationCts;
        private readonly MainViewModel _viewModel;
        private readonly IVolumeController _volumeController;

        /// <summary>
        /// After the constructor the leader and follower bitmaps are never null, because a failed
        /// load is replaced by a drawn bitmap.
        /// </summary>
        private SKBitmap _leaderBitmap;
        private SKBitmap _followerBitmap;
        private SKBitmap _flagBitmap;

        public AnimationService(AnimationConfig config)
        {
            // A null config throws before any sound, renderer or engine object is created.
            _config = config ?? throw new ArgumentNullException(nameof(config));

            // Инициализация контроллера громкости
            _volumeController = new VolumeController();
            // The controller starts from the configured volume. The sound service is forced to 0
            // just below and only follows the controller once OnEffectiveVolumeChanged is
            // subscribed at the end of this constructor.
            _volumeController.SetBaseVolume(_config.SoundVolume);

            // Создаем звуковой сервис
            _soundService = new SoundService();

            // Принудительно выключаем звук
            _soundService.SetVolume(0.0);
            _renderer = new SkRenderer();
            // The engine receives the same sound service and renderer instances that this class
            // later disposes.
            _engine = new AnimationEngine(_soundService, _renderer);

            // Предзагружаем звук
            Task.Run(async () =>
            {
                // The load is fire-and-forget: the constructor does not wait for it, and a failure
                // is only traced. A true result only means the player was asked to open the file.
                // Playback stays blocked until the player reports MediaOpened.
                try
                {
                    // This uses the same Tank-or-else switch as the image paths, so the sound
                    // always matches the chosen vehicle.
                    string soundPath = config.VehicleType == VehicleTypeEnum.Tank
                        ? config.TankSoundPath
                        : config.ShipSoundPath;

                    bool loaded = await _soundService.LoadAsync(soundPath);
                    Trace.WriteLine($"[Sound] Preloaded: {loaded}");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[Sound] Preload error: {ex.Message}");
                }
            });

            // Выбираем изображения в зависимости от типа транспорта
            string leaderPath = GetLeaderImagePath();
            string followerPath = GetFollowerImagePath();

            // The config sizes are truncated to whole pixels. A path that cannot be loaded gives
            // null here, and the fallback step below replaces it.
            _leaderBitmap = LoadScaledBitmap(leaderPath, (int)_config.LeaderWidth, (int)_config.LeaderHeight);
            _followerBitmap = LoadScaledBitmap(followerPath, (int)_config.FollowerWidth, (int)_config.FollowerHeight);

            // Загружаем флаг
            _flagBitmap = LoadFlagBitmap();

            // Фолбэк, если изображения не загрузились
            if (_leaderBitmap == null)
            {
                _leaderBitmap = CreateFallbackBitmap((int)_config.LeaderWidth, (int)_config.LeaderHeight);
            }
            if (_followerBitmap == null)
            {
                _followerBitmap = CreateFallbackBitmap((int)_config.FollowerWidth, (int)_config.FollowerHeight);
            }

            _viewModel = new MainViewModel(_config, _engine);
            // InitializeEngine hands the engine _leaderBitmap, so it has to come after the
            // fallback step; otherwise the engine could receive null.
            InitializeEngine();
            // The renderer is initialized before it is given the three bitmaps.
            _renderer.Initialize(_config);
            _renderer.SetLeaderBitmap(_leaderBitmap);
            _renderer.SetFollowerBitmap(_followerBitmap);
            _renderer.SetFlagBitmap(_flagBitmap);

            // Подписываемся на изменения громкости
            _volumeController.EffectiveVolumeChanged += OnEffectiveVolumeChanged;
        }

        /// <summary>
        /// Any vehicle type other than Tank falls through to the ship paths; the same holds for the
        /// follower image.
        /// </summary>
        private string GetLeaderImagePath()
        {
            return _config.VehicleType == VehicleTypeEnum.Tank
                ? _config.TankImagePath
                : _config.ShipImagePath;
        }

        private string GetFollowerImagePath()
        {
            return _config.VehicleType == VehicleTypeEnum.Tank
                ? _config.TankFollowerImagePath
                : _config.ShipFollowerImagePath;
        }

        /// <summary>
        /// Fits the image inside targetWidth × targetHeight while keeping its proportions, so one
        /// side equals the target and the other is no larger. Every failure returns null and leaves
        /// the choice of a replacement to the caller. That includes a missing resource, a path that
        /// is not an absolute URI, an undecodable stream and a zero target height, where the
        /// decimal division throws.
        /// </summary>
        private SKBitmap LoadScaledBitmap(string path, int targetWidth, int targetHeight)
        {
            try
            {
                // 1. Ищем ресурс через Application.GetResourceStream
                var resourceInfo = Application.GetResourceStream(new Uri(path, UriKind.Absolute));
                if (resourceInfo == null)
                {
                    return null;
                }

                // 2. Копируем в MemoryStream (важно для SkiaSharp)
                using (var memoryStream = new MemoryStream())
                {
                    resourceInfo.Stream.CopyTo(memoryStream);
                    // The position is rewound after the copy so that decoding starts at the first
                    // byte.
                    memoryStream.Position = 0;

                    // 3. Декодируем SKBitmap из потока
                    var originalBitmap = SKBitmap.Decode(memoryStream);
                    if (originalBitmap == null)
                    {
                        return null;
                    }

                    // 4. Рассчитываем целевой размер
                    decimal originalAspect = (decimal)originalBitmap.Width / originalBitmap.Height;
                    decimal targetAspect = (decimal)targetWidth / targetHeight;

                    int newWidth, newHeight;
                    // Example: a 400×200 image (aspect 2) fitted into 200×150 (aspect about 1.33)
                    // is wider than the target, so it gets width 200 and height 200 / 2 = 100. A
                    // 100×200 image (aspect 0.5) takes the else branch and gets height 150 and
                    // width 75.
                    if (originalAspect > targetAspect)
                    {
                        newWidth = targetWidth;
                        newHeight = (int)(targetWidth / originalAspect);
                    }
                    else
                    {
                        newHeight = targetHeight;
                        newWidth = (int)(targetHeight * originalAspect);
                    }

                    // 5. Масштабируем (автоматически сохраняем альфа-канал)
                    return originalBitmap.Resize(new SKImageInfo(newWidth, newHeight), new SKSamplingOptions(SKCubicResampler.CatmullRom));
                }
            }
            catch (Exception)
            {
                // При ошибке возвращаем null
                return null;
            }
        }

        /// <summary>
        /// Fills the whole bitmap dark grey. In black it then draws a bar 40 px wide that starts 50
        /// px from the right edge, a third of the way down and half the height tall. It adds two
        /// radius-20 circles 30 px above the bottom, at a quarter and at three quarters of the
        /// width. For 200×100 the bar spans x 150–190 and y 33–83, and the circles are centred at
        /// (50, 70) and (150, 70).
        /// </summary>
        private SKBitmap CreateFallbackBitmap(int width, int height)
        {
            var bitmap = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { Color = SKColors.DarkGray })
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawRect(0, 0, width, height, paint);

                // Добавляем простые элементы, похожие на танк/корабль
                paint.Color = SKColors.Black;
                canvas.DrawRect(width - 50, height / 3, 40, height / 2, paint);
                canvas.DrawCircle(width / 4, height - 30, 20, paint);
                canvas.DrawCircle(width * 3 / 4, height - 30, 20, paint);
            }
            return bitmap;
        }

        /// <summary>
        /// Decodes through WPF imaging instead of Skia. BitmapImage reads the pack URI, the frame
        /// is re-encoded to PNG in memory, and Skia decodes that PNG. A path that throws is skipped
        /// in favour of the next one. The drawn flag is used only when no attempt returned.
        /// </summary>
        private SKBitmap LoadFlagBitmap()
        {
            try
            {
                // 1. Список путей к изображению флага
                string[] pathsToTry = {
            "pack://application:,,,/Most.VictoryDayAnimation;component/Images/znamya.png"
        };

                // 2. Пробуем каждый путь
                foreach (string path in pathsToTry)
                {
                    try
                    {
                        var bitmapImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(path, UriKind.Absolute));

                        // Конвертируем в SKBitmap
                        var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapImage));

                        using (var memStream = new System.IO.MemoryStream())
                        {
                            encoder.Save(memStream);
                            // The stream is rewound after encoding so that Skia reads the PNG from
                            // its start.
                            memStream.Position = 0;
                            return SKBitmap.Decode(memStream);
                        }
                    }
                    catch
                    {
                        // Пробуем следующий путь
                    }
                }
            }
            catch
            {
                // Ignore all exceptions
            }

            // Возвращаем запасной вариант, если не удалось загрузить
            return CreateFallbackFlagBitmap();
        }

        private SKBitmap CreateFallbackFlagBitmap()
        {
            // Создаем флаг 64x48 (соотношение как у реального флага)
            var bitmap = new SKBitmap(64, 48, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);

                using (var bgPaint = new SKPaint { Color = new SKColor(255, 0, 0), IsAntialias = true })
                {
                    // Рисуем флаг с отступами
                    int margin = 4;
                    // With the 4 px margin the red area is 56×40 starting at (4, 4), which leaves
                    // a transparent border around it.
                    canvas.DrawRect(margin, margin, bitmap.Width - margin * 2, bitmap.Height - margin * 2, bgPaint);

                    // Returning from inside the using blocks disposes only the canvas and the
                    // paint; the bitmap itself passes to the caller.
                    return bitmap;
                }
            }
        }

        /// <summary>
        /// The engine reads the volume through this provider each time it needs it, so later
        /// controller changes reach the engine without another call.
        /// </summary>
        private void InitializeEngine()
        {
            _engine.Initialize(_config, _leaderBitmap);

            // Устанавливаем провайдер громкости через volume controller
            _engine.SetVehicleVolumeProvider(() =>
            {
                return _volumeController.GetEffectiveVolume();
            });
        }

        /// <summary>
        /// Within this class, this is the only SetVolume call after the constructor's forced zero,
        /// so sound stays silent until the controller raises this event.
        /// </summary>
        private void OnEffectiveVolumeChanged(double effectiveVolume)
        {
            // Обновляем громкость аудиосервиса
            _soundService?.SetVolume(effectiveVolume);
        }

        /// <summary>
        /// Any volume change that results from visibility reaches the sound service through
        /// OnEffectiveVolumeChanged.
        /// </summary>
        public void SetWindowVisibility(bool isVisible)
        {
            _volumeController.SetWindowVisibility(isVisible);
        }

        public MainViewModel GetMainViewModel()
        {
            return _viewModel;
        }

        /// <summary>
        /// Throws once the service is disposed. If a canvas already exists it does nothing, so a
        /// second call before a stop is ignored. The canvas is created and awaited before the frame
        /// handler is hooked, so the first tick already finds it.
        /// </summary>
        public async Task StartAsync(Panel hostPanel)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(AnimationService));
            }

            if (_skiaElement != null)
            {
                return;
            }

            // The panel is kept so that the stop methods can reach its dispatcher and remove the
            // canvas later.
            _hostPanel = hostPanel ?? throw new ArgumentNullException(nameof(hostPanel));

            await InitializeSkiaElement();
            StartAnimationLoop();
            _viewModel.StartAnimation();
        }

        private async Task InitializeSkiaElement()
        {
            // Runs on the panel's dispatcher because a panel's children can only be changed on its
            // owning thread. Clearing removes every existing child of the panel, not only an
            // earlier canvas.
            await _hostPanel.Dispatcher.InvokeAsync(() =>
            {
                _hostPanel.Children.Clear();
                // With IgnorePixelScaling false the paint surface is sized in device pixels, so
                // e.Info can be larger than ActualWidth/ActualHeight on scaled displays. Turning
                // hit testing off lets input reach the elements underneath.
                _skiaElement = new SKElement
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    IgnorePixelScaling = false,
                    IsHitTestVisible = false
                };

                _skiaElement.PaintSurface += OnPaintSurface;
                _hostPanel.Children.Add(_skiaElement);
            });
        }

        /// <summary>
        /// CompositionTarget.Rendering is a static event that fires on the UI thread once per
        /// frame. It keeps this instance alive until it is removed in StopAsync,
        /// StopImmediateAsync or Dispose. The time is reset here so the first delta is small.
        /// </summary>
        private void StartAnimationLoop()
        {
            _lastUpdateTime = DateTime.Now;
            _animationCts = new CancellationTokenSource();

            // Используем CompositionTarget.Rendering - это основной цикл рендеринга WPF
            CompositionTarget.Rendering += OnCompositionTargetRendering;
        }

        private void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            // Example: after a 100 ms stall the delta is 0.1 s, but only 0.033 s is applied, so
            // the animation slows down instead of jumping. At 60 FPS about 0.0167 s passes through
            // unchanged.
            double deltaTime = (now - _lastUpdateTime).TotalSeconds;
            _lastUpdateTime = now;

            // Ограничиваем deltaTime, чтобы избежать рывков
            if (deltaTime > 0.033) deltaTime = 0.033; // Макс 33 мс (30 FPS)

            // Обновляем анимацию
            double width = _skiaElement?.ActualWidth ?? 800;
            double height = _skiaElement?.ActualHeight ?? 600;

            // Before layout ActualWidth and ActualHeight are 0, so the update is skipped but a
            // redraw is still requested. The 800×600 defaults apply only when the element is null.
            if (width > 0 && height > 0)
            {
                _viewModel.UpdateAnimation(deltaTime, width, height);
            }

            // Запрашиваем перерисовку
            _skiaElement?.InvalidateVisual();
        }

        /// <summary>
        /// Only draws the view model's current state; time advances only in the frame handler.
        /// </summary>
        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // Skips drawing once the service is disposed, after the canvas has been removed, or
            // before layout has given it a size.
            if (_isDisposed || _skiaElement == null || _skiaElement.ActualWidth <= 0 || _skiaElement.ActualHeight <= 0)
            {
                return;
            }

            SKCanvas canvas = e.Surface.Canvas;
            SKImageInfo info = e.Info;

            if (info.Width <= 0 || info.Height <= 0)
            {
                return;
            }

            canvas.Clear(SKColors.Transparent);

            // Получаем DPI-масштаб для правильного позиционирования
            var presentationSource = PresentationSource.FromVisual(_skiaElement);
            // M11 and M22 of TransformToDevice are the device-pixel scale, for example 1.5 at 144
            // DPI. When the element has no presentation source, 1.0 is used.
            double dpiScaleX = presentationSource?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
            double dpiScaleY = presentationSource?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;


            // Получаем состояние анимации
            var animationState = _viewModel.GetAnimationState();

            // The view model was updated with the element's device-independent size while this
            // canvas is in device pixels, so the renderer receives both scale factors together
            // with the vehicles and smoke particles.
            _renderer.Render(canvas,
                             dpiScaleX, // Передаем масштаб по X
                             dpiScaleY,       // Передаем масштаб по Y
                             animationState.Vehicles,
                             animationState.SmokeParticles);
        }

        /// <summary>
        /// Does nothing if the service is disposed or StartAsync never ran. On the UI thread it
        /// unhooks the frame handler and removes the canvas. Setting _skiaElement to null lets
        /// StartAsync run again. StopImmediateAsync matches this method except that it ends with
        /// StopAnimationImmediate instead of StopAnimation.
        /// </summary>
        public async Task StopAsync()
        {
            if (_isDisposed || _hostPanel == null)
            {
                return;
            }

            _animationCts?.Cancel();
            _animationCts?.Dispose();
            _animationCts = null;

            try
            {
                await _hostPanel.Dispatcher.InvokeAsync(() =>
                {
                    CompositionTarget.Rendering -= OnCompositionTargetRendering;
                    if (_skiaElement != null)
                    {
                        _skiaElement.PaintSurface -= OnPaintSurface;
                        _hostPanel.Children.Remove(_skiaElement);
                        _skiaElement = null;
                    }
                });
            }
            finally
            {
                // Убеждаемся, что отписались в любом случае
                try
                {
                    // Removing a handler that is no longer attached has no effect. This second
                    // removal therefore only matters when the dispatcher call threw before
                    // reaching its own removal.
                    CompositionTarget.Rendering -= OnCompositionTargetRendering;
                }
                catch { } // Игнорируем ошибки при отписке
            }

            _viewModel?.StopAnimation();
        }

        public void SetAnimationEnabled(bool isEnabled)
        {
            _viewModel.IsAnimationEnabled = isEnabled;
        }

        public async Task StopImmediateAsync()
        {
            if (_isDisposed || _hostPanel == null)
            {
                return;
            }

            _animationCts?.Cancel();
            _animationCts?.Dispose();
            _animationCts = null;

            try
            {
                await _hostPanel.Dispatcher.InvokeAsync(() =>
                {
                    CompositionTarget.Rendering -= OnCompositionTargetRendering;
                    if (_skiaElement != null)
                    {
                        _skiaElement.PaintSurface -= OnPaintSurface;
                        _hostPanel.Children.Remove(_skiaElement);
                        _skiaElement = null;
                    }
                });
            }
            finally
            {
                // Убеждаемся, что отписались в любом случае
                try
                {
                    CompositionTarget.Rendering -= OnCompositionTargetRendering;
                }
                catch { } // Игнорируем ошибки при отписке
            }

            _viewModel?.StopAnimationImmediate();
        }

        /// <summary>
        /// Returns the configured starting volume, not the current effective one.
        /// </summary>
        public double GetDefaultSoundVolume()
        {
            return _config.SoundVolume;
        }

        /// <summary>
        /// Returns the same instance as GetMainViewModel.
        /// </summary>
        public MainViewModel GetViewModel()
        {
            return _viewModel;
        }

        /// <summary>
        /// Detaches the Rendering handler but not the canvas. StopAsync or StopImmediateAsync
        /// must run first to remove the canvas, because both return early once disposed. The
        /// bitmaps are released after the engine and renderer that were given them.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;

            // Dispatcher.Invoke blocks until the handler has been removed on the UI thread. When
            // StartAsync never ran, _hostPanel is null and nothing is invoked.
            _hostPanel?.Dispatcher.Invoke(() => CompositionTarget.Rendering -= OnCompositionTargetRendering);

            _engine?.Dispose();
            _renderer?.Dispose();
            _soundService?.Dispose();
            _viewModel?.Dispose();

            _leaderBitmap?.Dispose();
            _followerBitmap?.Dispose();
            _flagBitmap?.Dispose();
        }
    }
}
