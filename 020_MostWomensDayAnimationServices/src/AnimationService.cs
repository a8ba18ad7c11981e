/*
 * Hosts a SkiaSharp animation of a vehicle inside a panel supplied by the caller, and wires the
 * volume controller, sound, engine, view model and renderer together. The constructor builds these
 * parts with the sound muted, starts a background preload of the tank or ship sound, and loads the
 * vehicle and flag bitmaps, which go to the engine and renderer. StartAsync then puts an SKElement
 * into the panel and hooks CompositionTarget.Rendering. On each WPF frame the view model is
 * advanced by the elapsed seconds and the element is invalidated; its PaintSurface handler then
 * draws the view model's current state. StopAsync detaches the element and the frame handler, and
 * Dispose releases the owned components and bitmaps.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Most.WomensDayAnimation.Config;
using Most.WomensDayAnimation.ViewModels;
using Most.WomensDayAnimation.Services.Core.Interfaces;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;
using Most.WomensDayAnimation.Services.Sound;
using Most.WomensDayAnimation.Services.Engine;
using Most.WomensDayAnimation.Services;
using Most.WomensDayAnimation.Services.Rendering;

namespace Most.WomensDayAnimation.Services
{
    public class AnimationService : IAnimationService
    {
        // ==================== Поля ====================
        private readonly ISkRenderer _renderer;
        private readonly AnimationConfig _config;
        private readonly ISoundService _soundService;
        private readonly IAnimationEngine _engine;
        /// <summary>
        /// Set only by StartAsync; until then StopAsync does nothing.
        /// </summary>
        private Panel _hostPanel;
        private CancellationTokenSource _animationCts;
        private bool _isDisposed;
        /// <summary>
        /// Non-null between a completed StartAsync and StopAsync; StartAsync returns early while it
        /// is set, so a second start adds no second element.
        /// </summary>
        private SKElement _skiaElement;
        /// <summary>
        /// Time of the previous frame, used by UpdateAnimation to compute the elapsed seconds;
        /// StartAnimationLoop resets it so the first delta is not measured from construction.
        /// </summary>
        private DateTime _lastUpdateTime;
        private readonly MainViewModel _viewModel;
        private readonly IVolumeController _volumeController;
        /// <summary>
        /// Owned here and disposed in Dispose, after the engine and renderer that were handed this
        /// instance.
        /// </summary>
        private SKBitmap _machineBitmap;
        private SKBitmap _flagBitmap;
        // ==================== Конструктор ====================
        public AnimationService(AnimationConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));

            // 1. Сначала создаём _volumeController
            _volumeController = new VolumeController();
            // The controller's effective volume, not this base value directly, is what
            // OnEffectiveVolumeChanged pushes to the sound service and what the engine's volume
            // provider returns.
            _volumeController.SetBaseVolume(_config.SoundVolume);

            // 2. Создаём звук с выключенной громкостью
            _soundService = new SoundService();
            // Starts muted; later volume changes arrive through OnEffectiveVolumeChanged, which is
            // subscribed at step 10.
            _soundService.SetVolume(0);

            // 3. Создаём engine
            _engine = new AnimationEngine(_soundService);

            // 4. Создаём renderer
            _renderer = new SkRenderer();

            // 5. Загружаем звук
            Task.Run(async () =>
            {
                // Runs on a thread-pool thread and is not awaited, so the constructor returns
                // before the sound is ready; the result and any exception only go to Trace.
                try
                {
                    // Tank selects TankSoundPath; every other vehicle type uses ShipSoundPath.
                    string soundPath = config.VehicleType == WomensDayVehicleTypeEnum.Tank
                        ? config.TankSoundPath
                        : config.ShipSoundPath;
                    bool soundReady = await _soundService.LoadAsync(soundPath);
                    System.Diagnostics.Trace.WriteLine($"[Sound] Preloaded: {soundReady}");
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"[Sound] Preload error: {ex.Message}");
                }
            });

            // 6. Создаём ViewModel
            _viewModel = new MainViewModel(_config, _engine);

            // 7. Загружаем изображения
            _machineBitmap = LoadMachineBitmap();
            // Both loaders catch exceptions and return a drawn fallback bitmap instead of
            // throwing.
            _flagBitmap = LoadFlagBitmap();

            // 8. Инициализируем engine
            InitializeEngine();

            // 9. Инициализируем renderer
            _renderer.Initialize(_config);
            // The bitmaps must be loaded before this point; the renderer gets the same instances
            // that Dispose later frees.
            _renderer.SetMachineBitmap(_machineBitmap);
            _renderer.SetFlagBitmap(_flagBitmap);

            // 10. Подписываемся на события ПОСЛЕ инициализации
            _volumeController.EffectiveVolumeChanged += OnEffectiveVolumeChanged;

            // 11. Инициализируем обработчики
            InitializeEventHandlers();
        }
        /// <summary>
        /// Gives the engine the config and the vehicle bitmap, then a callback, so the engine asks
        /// the controller for the current effective volume each time rather than keeping a copied
        /// value.
        /// </summary>
        private void InitializeEngine()
        {
            _engine.Initialize(_config, _machineBitmap);

            // Подключаем VolumeController к Engine
            _engine.SetVehicleVolumeProvider(() =>
            {
                return _volumeController.GetEffectiveVolume();
            });
        }

        /// <summary>
        /// The view model's VehicleRequested event is the only one handled; each request becomes a
        /// forced call.
        /// </summary>
        private void InitializeEventHandlers()
        {
            // Обработчик запроса вызова транспорта
            _viewModel.VehicleRequested += OnVehicleRequested;
        }

        /// <summary>
        /// Pushes every effective-volume change from the controller straight to the sound service.
        /// </summary>
        private void OnEffectiveVolumeChanged(double effectiveVolume)
        {
            _soundService?.SetVolume(effectiveVolume);
        }

        /// <summary>
        /// Only the volume controller is told about visibility; any volume change that results
        /// reaches the sound through OnEffectiveVolumeChanged.
        /// </summary>
        public void SetWindowVisibility(bool isVisible)
        {
            _volumeController.SetWindowVisibility(isVisible);
        }

        public MainViewModel GetMainViewModel()
        {
            return _viewModel;
        }

        // ==================== Инициализация ====================
        public async Task StartAsync(Panel hostPanel)
        {
            if (_isDisposed)
                throw new ObjectDisposedException(nameof(AnimationService));

            // Already started: a repeated call returns without clearing the panel or adding
            // another frame handler.
            if (_skiaElement != null)
                return;

            _hostPanel = hostPanel ?? throw new ArgumentNullException(nameof(hostPanel));

            // Инициализация SKElement в UI потоке
            await InitializeSkiaElement();

            // Запуск анимации
            StartAnimationLoop();

            // Запуск логики ViewModel
            _viewModel.StartAnimation();
        }

        /// <summary>
        /// Runs on the panel's dispatcher because a panel's children may only be changed from its
        /// UI thread. Every existing child is removed first, so the canvas element ends up as the
        /// panel's only child.
        /// </summary>
        private async Task InitializeSkiaElement()
        {
            await _hostPanel.Dispatcher.InvokeAsync(() =>
            {
                _hostPanel.Children.Clear();

                // Stretches to fill the panel. With IgnorePixelScaling false the surface is sized
                // in device pixels, which is why OnPaintSurface reads the DPI scale. Turning hit
                // testing off lets mouse input pass through to whatever lies beneath.
                _skiaElement = new SKElement
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                    IgnorePixelScaling = false,
                    IsHitTestVisible = false
                };

                // Subscribed before the element is added; StopAsync unsubscribes before removing
                // it.
                _skiaElement.PaintSurface += OnPaintSurface;
                _hostPanel.Children.Add(_skiaElement);
            });
        }

        /// <summary>
        /// Resets the frame clock and hooks the per-frame callback; the token source made here is
        /// cancelled and disposed in StopAsync.
        /// </summary>
        private void StartAnimationLoop()
        {
            _lastUpdateTime = DateTime.Now;
            _animationCts = new CancellationTokenSource();

            // Fires once per WPF frame on the UI thread. The handler is static-event subscribed,
            // so this service stays referenced until StopAsync or Dispose removes it.
            CompositionTarget.Rendering += OnCompositionTargetRendering;
        }

        // ==================== Рендеринг ====================
        private void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            // Once disposed, no update or invalidate takes place on this frame.
            if (_isDisposed)
            {
                CompositionTarget.Rendering -= OnCompositionTargetRendering;
                return;
            }

            // Обновление анимации
            UpdateAnimation();

            // Запрос перерисовки
            _skiaElement?.InvalidateVisual();
        }


        /// <summary>
        /// Measures wall-clock seconds since the previous frame and passes them to the view model
        /// together with the canvas size. While the element is null the size defaults to 800 by
        /// 600.
        /// </summary>
        private void UpdateAnimation()
        {
            var now = DateTime.Now;
            // Example: frames at 10.000 s and 10.016 s give a deltaTime of 0.016, and 10.016
            // becomes the reference for the next frame.
            var deltaTime = (now - _lastUpdateTime).TotalSeconds;
            _lastUpdateTime = now;

            // Обновляем ViewModel (он обновит Engine внутри)
            double width = _skiaElement?.ActualWidth ?? 800;
            double height = _skiaElement?.ActualHeight ?? 600;

            _viewModel.UpdateAnimation(deltaTime, width, height);
        }

        /// <summary>
        /// Draws nothing until the element has a layout size and a non-empty surface, and nothing
        /// after Dispose.
        /// </summary>
        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            if (_isDisposed || _skiaElement == null ||
                _skiaElement.ActualWidth <= 0 || _skiaElement.ActualHeight <= 0)
                return;

            SKCanvas canvas = e.Surface.Canvas;
            SKImageInfo info = e.Info;

            if (info.Width <= 0 || info.Height <= 0)
                return;

            // Очистка
            canvas.Clear(SKColors.Transparent);

            // Получаем DPI
            var presentationSource = PresentationSource.FromVisual(_skiaElement);
            // M11 and M22 of the device transform are the horizontal and vertical DPI scale, e.g.
            // 1.5 at 144 DPI. Without a presentation source both scales are 1.
            double scaleX = presentationSource?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
            double scaleY = presentationSource?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;

            // Получаем текущее состояние анимации
            var animationState = _viewModel.GetAnimationState();

            // Рендерим
            _renderer.Render(canvas, scaleX, scaleY, animationState.Vehicle, animationState.SmokeParticles);
        }

        /// <summary>
        /// Unlike CallVehicle, this forwards without checking disposal or IsVehicleRunning.
        /// </summary>
        private void OnVehicleRequested(double from, double to, double durationSeconds)
        {
            // Логика обработки запроса вызова транспорта
            _viewModel.ForceCallVehicle();
        }

        // ==================== Остановка ====================
        public async Task StopAsync()
        {
            // There is nothing to stop before StartAsync has set the panel, and nothing is done
            // after Dispose.
            if (_isDisposed || _hostPanel == null)
                return;

            _animationCts?.Cancel();
            _animationCts?.Dispose();
            _animationCts = null;

            try
            {
                // The handler is unhooked and the element removed on the panel's dispatcher
                // because the visual tree belongs to the UI thread.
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
                try
                {
                    // Repeated here so the frame handler is detached even if the dispatcher call
                    // throws; removing a handler that is not attached has no effect.
                    CompositionTarget.Rendering -= OnCompositionTargetRendering;
                }
                catch { }
            }
            // Not reached if the dispatcher call throws, because the exception propagates once the
            // finally block has run.
            _viewModel?.StopAnimation();
        }

        // ==================== Управление ====================
        public void CallVehicle()
        {
            // Ignored after Dispose and while a vehicle is already running.
            if (_isDisposed || _viewModel.IsVehicleRunning)
                return;

            _viewModel.ForceCallVehicle();
        }

        public void SetAnimationEnabled(bool isEnabled)
        {
            _viewModel.IsAnimationEnabled = isEnabled;
        }

        public double GetDefaultSoundVolume()
        {
            // Returns the configured base volume, not the current effective one.
            return _config.SoundVolume;
        }

        /// <summary>
        /// Returns the same instance as GetMainViewModel.
        /// </summary>
        public MainViewModel GetViewModel()
        {
            return _viewModel;
        }

        // ==================== Очистка ресурсов ====================
        public void Dispose()
        {
            // Dispose does not detach the canvas element; StopAsync removes it. The frame handler
            // removes itself on the first frame after Dispose.
            if (_isDisposed)
                return;

            // Set first so the frame and paint handlers stop their work at once.
            _isDisposed = true;

            _engine?.Dispose();
            _renderer?.Dispose();
            _soundService?.Dispose();
            _viewModel?.Dispose();

            // Bitmaps are freed last, after the engine and renderer that were given them.
            _machineBitmap?.Dispose();
            _flagBitmap?.Dispose();
        }

        /// <summary>
        /// Reads the tank or ship image as a WPF resource and copies it into a memory stream for
        /// Skia to decode. Any exception, including the one thrown for a null resource, leads to
        /// the drawn fallback.
        /// </summary>
        private SKBitmap LoadMachineBitmap()
        {
            try
            {
                string imagePath = _config.VehicleType == WomensDayVehicleTypeEnum.Tank
                    ? _config.TankImagePath
                    : _config.ShipImagePath;

                // Пробуем загрузить как ресурс
                var resourceInfo = System.Windows.Application.GetResourceStream(new Uri(imagePath, UriKind.RelativeOrAbsolute));
                // A null resource is turned into an exception so it goes down the same fallback
                // path.
                if (resourceInfo == null)
                    throw new FileNotFoundException($"Resource not found: {imagePath}");

                using (var stream = new MemoryStream())
                {
                    resourceInfo.Stream.CopyTo(stream);
                    // Rewinds after the copy; otherwise Decode would start reading at the end of
                    // the stream.
                    stream.Position = 0;
                    return SKBitmap.Decode(stream);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[Animation] Ошибка загрузки изображения: {ex.Message}");
                return CreateFallbackMachineBitmap();
            }
        }

        /// <summary>
        /// Tries each pack URI in order, re-encoding the WPF BitmapImage to PNG in memory so Skia
        /// can decode it. The first success is returned, and the red fallback is used when all of
        /// them fail.
        /// </summary>
        private SKBitmap LoadFlagBitmap()
        {
            try
            {
                // Сначала пробуем загрузить конкретный файл флага
                string[] possiblePaths = new[]
                {
            "pack://application:,,,/Most.WomensDayAnimation;component/Images/flag0803.png",
        };

                foreach (var path in possiblePaths)
                {
                    try
                    {
                        var bitmapImage = new BitmapImage(new Uri(path, UriKind.Absolute));

                        using (var stream = new MemoryStream())
                        {
                            // PNG encoding keeps the alpha channel of the source frame for Skia.
                            var encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                            encoder.Save(stream);
                            stream.Position = 0;

                            System.Diagnostics.Trace.WriteLine($"[Animation] Flag loaded: {path}");
                            return SKBitmap.Decode(stream);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine($"[Animation] Flag load failed {path}: {ex.Message}");
                    }
                }

                return CreateFallbackFlagBitmap();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[Animation] Flag error: {ex.Message}");
                return CreateFallbackFlagBitmap();
            }
        }

        /// <summary>
        /// The fallback vehicle is a 250 by 180 dark grey block with a black 40 by 80 rectangle at
        /// x 200 and two black wheels of radius 20 centred at x 60 and x 180 on y 150, so the
        /// wheels end at y 170, inside the bitmap.
        /// </summary>
        private SKBitmap CreateFallbackMachineBitmap()
        {
            var bitmap = new SKBitmap(250, 180);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { Color = SKColors.DarkGray })
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawRect(0, 0, 250, 180, paint);
                paint.Color = SKColors.Black;
                canvas.DrawRect(200, 50, 40, 80, paint);
                canvas.DrawCircle(60, 150, 20, paint);
                canvas.DrawCircle(180, 150, 20, paint);
            }
            return bitmap;
        }

        /// <summary>
        /// The fallback flag is a transparent 64 by 48 bitmap with a red 56 by 40 rectangle at (4,
        /// 4), leaving a 4-pixel margin on every side.
        /// </summary>
        private SKBitmap CreateFallbackFlagBitmap()
        {
            var bitmap = new SKBitmap(64, 48, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);
                using (var paint = new SKPaint { Color = new SKColor(255, 0, 0), IsAntialias = true })
                {
                    canvas.DrawRect(4, 4, 56, 40, paint);
                }
            }
            return bitmap;
        }
    }
}
