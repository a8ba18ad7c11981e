/*
 * Hosts the snow animation inside a WPF Panel. The constructor wires up a volume controller, a
 * sound service, the engine, the renderer and a SimplifiedMainViewModel, preloads the vehicle
 * sound in the background and loads the vehicle bitmap with a drawn fallback. Nothing is shown
 * until StartAsync places an SKElement in the panel on the UI thread and hooks
 * CompositionTarget.Rendering. On each frame that handler advances the view model by the elapsed
 * time and invalidates the element. The element's PaintSurface handler then asks the view model
 * for the whole animation state and passes it to the renderer, while StopAsync undoes the hookup
 * and Dispose releases the owned components.
 */
using Most.NewYearAnimation.Config;
using Most.NewYearAnimation.Services.Core.Interfaces;
using Most.NewYearAnimation.Services.Engine;
using Most.NewYearAnimation.Services.Rendering;
using Most.NewYearAnimation.Services.Sound;
using Most.NewYearAnimation.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Most.NewYearAnimation.Services
{
    // Финальная версия - использует только SimplifiedMainViewModel
    public class SnowAnimationServiceFinal : ISnowAnimationService
    {
        private readonly ISkRenderer _renderer;
        private readonly SnowAnimationConfig _config;
        private readonly ISoundService _soundService;
        private readonly ISnowAnimationEngine _engine;
        private readonly SimplifiedMainViewModel _viewModel;
        private readonly IVolumeController _volumeController;

        private Panel _hostPanel;
        /// <summary>
        /// Non-null from StartAsync until StopAsync; StartAsync checks it to ignore repeated
        /// starts.
        /// </summary>
        private SKElement _skiaElement;
        private CancellationTokenSource _animationCts;
        private SKBitmap _machineBitmap;
        private DateTime _lastUpdateTime;
        private bool _isDisposed;

        public SnowAnimationServiceFinal(SnowAnimationConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));

            // Инициализация контроллера громкости
            _volumeController = new VolumeController();
            // Clamps the configured volume into [0, 1]; the engine later reads the effective
            // volume through the provider set in InitializeEngine.
            _volumeController.SetBaseVolume(_config.SoundVolume);

            // Инициализация сервисов
            _soundService = new SoundService();
            // The sound service starts silent; afterwards its volume changes only through
            // OnEffectiveVolumeChanged.
            _soundService.SetVolume(0);

            // Инициализация движка
            _engine = new SnowAnimationEngine(_soundService);

            // Инициализация рендерера
            _renderer = new SkRenderer(); // Конструктор без параметров

            // Загрузка звука заранее
            _ = Task.Run(async () =>
            {
                try
                {
                    // Tank selects the tank sound, and every other vehicle type uses the ship
                    // sound. The load runs on a thread-pool thread at the same time as the rest of
                    // the constructor, and failures are only traced.
                    string soundPath = config.SnowPlowVehicle == SnowPlowVehicleType.Tank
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

            // Инициализация ViewModel
            _viewModel = new SimplifiedMainViewModel(_config, _engine);

            // Загрузка изображения машины
            _machineBitmap = LoadMachineBitmap();

            // Инициализация компонентов
            InitializeEngine();
            _renderer.Initialize(_config); // Инициализируем рендерер конфигурацией
            _renderer.SetMachineBitmap(_machineBitmap);

            // Подписки
            _volumeController.EffectiveVolumeChanged += OnEffectiveVolumeChanged;
            InitializeEventHandlers();
        }

        private void InitializeEngine()
        {
            _engine.Initialize(_config, _machineBitmap);
            // The engine gets the same bitmap as the renderer, and a lambda instead of a fixed
            // volume, so each read sees the current effective volume, which is 0 while the window
            // is hidden.
            _engine.SetSnowplowVolumeProvider(() => _volumeController.GetEffectiveVolume());
        }

        private void InitializeEventHandlers()
        {
            _viewModel.SnowplowRequested += OnSnowplowRequested;
        }

        private void OnEffectiveVolumeChanged(double effectiveVolume)
        {
            _soundService?.SetVolume(effectiveVolume);
        }

        public void SetWindowVisibility(bool isVisible)
        {
            // Hiding the window drops the effective volume to 0, and the new value reaches the
            // sound service through OnEffectiveVolumeChanged.
            _volumeController.SetWindowVisibility(isVisible);
        }

        public SimplifiedMainViewModel GetSimplifiedViewModel()
        {
            return _viewModel;
        }

        // ==================== ISnowAnimationService Implementation ====================

        public async Task StartAsync(Panel hostPanel)
        {
            // Once disposed, starting throws; once started, a second call returns without doing
            // anything.
            if (_isDisposed) throw new ObjectDisposedException(nameof(SnowAnimationServiceFinal));
            if (_skiaElement != null) return;

            _hostPanel = hostPanel ?? throw new ArgumentNullException(nameof(hostPanel));

            await InitializeSkiaElement();
            StartAnimationLoop();
            _viewModel.StartAnimation();
        }

        private async Task InitializeSkiaElement()
        {
            // Panel children must be changed on the panel's dispatcher thread; Clear also removes
            // anything else the panel held.
            await _hostPanel.Dispatcher.InvokeAsync(() =>
            {
                _hostPanel.Children.Clear();
                // With IgnorePixelScaling off, the surface is sized in device pixels, which is why
                // OnPaintSurface passes DPI scales to the renderer; hit testing is off so the
                // overlay does not take mouse input.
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

        private void StartAnimationLoop()
        {
            // Seeding the timestamp here keeps the first frame's delta near zero, rather than the
            // time since construction.
            _lastUpdateTime = DateTime.Now;
            _animationCts = new CancellationTokenSource();
            // Rendering fires once per WPF frame on the UI thread. It is a static event, so the
            // handler keeps this instance alive until StopAsync removes it, or until the handler
            // removes itself on the first frame after Dispose.
            CompositionTarget.Rendering += OnCompositionTargetRendering;
        }

        private void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            // After Dispose, the first frame detaches the handler and skips the update, because
            // the components the update would touch are already disposed.
            if (_isDisposed)
            {
                CompositionTarget.Rendering -= OnCompositionTargetRendering;
                return;
            }
            UpdateAnimation();
            _skiaElement?.InvalidateVisual();
        }

        private void UpdateAnimation()
        {
            var now = DateTime.Now;
            // Wall-clock seconds since the last frame, for example about 0.0167 at 60 frames per
            // second.
            double deltaTime = (now - _lastUpdateTime).TotalSeconds;
            _lastUpdateTime = now;

            // 800 by 600 is used only when the element is gone; before layout, ActualWidth and
            // ActualHeight are 0 instead.
            double width = _skiaElement?.ActualWidth ?? 800;
            double height = _skiaElement?.ActualHeight ?? 600;

            // Используем SimplifiedMainViewModel
            _viewModel.UpdateAnimation(deltaTime, width, height);
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            if (_isDisposed || _skiaElement == null) return;

            var width = _skiaElement.ActualWidth;
            var height = _skiaElement.ActualHeight;

            if (width <= 0 || height <= 0) return;

            var canvas = e.Surface.Canvas;
            var info = e.Info;

            if (info.Width <= 0 || info.Height <= 0) return;

            // Очищаем фон
            canvas.Clear(SKColors.Transparent);

            // Получаем DPI масштабирование
            var source = PresentationSource.FromVisual(_skiaElement);
            // M11 and M22 of the device transform are the horizontal and vertical DPI scales, for
            // example 1.5 at 144 DPI; 1.0 is used when the element is not connected to a
            // presentation source.
            double dpiScaleX = source?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
            double dpiScaleY = source?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;

            // Получаем все состояния анимации одним вызовом
            var animationState = _viewModel.GetAnimationState();

            // Рендерим через ISkRenderer
            _renderer.Render(
                canvas,
                dpiScaleX,
                dpiScaleY,
                animationState.Snowflakes,
                animationState.SnowPiles,
                animationState.Snowplow,
                animationState.SnowBall,
                animationState.SmokeParticles
            );
        }

        private void OnSnowplowRequested(double from, double to, double durationSeconds)
        {
            // The requested range and duration are ignored, and the snowplow is forced even if one
            // is already running, unlike in CallSnowplow.
            _viewModel.ForceCallSnowplow();
        }

        public async Task StopAsync()
        {
            // Nothing was started while the host panel is unset.
            if (_isDisposed || _hostPanel == null) return;

            _animationCts?.Cancel();
            _animationCts?.Dispose();
            _animationCts = null;

            try
            {
                // Handler removal and element teardown run on the UI thread; afterwards
                // _skiaElement is null, so StartAsync can attach a new element to the same panel.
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
                    // Repeats the removal outside the dispatcher in case the InvokeAsync call
                    // failed; any exception from it is swallowed.
                    CompositionTarget.Rendering -= OnCompositionTargetRendering;
                }
                catch { }
            }

            // Reached only when the dispatcher call succeeded, because an exception from it
            // propagates past the finally block.
            _viewModel?.StopAnimation();
        }

        public void CallSnowplow()
        {
            // Ignored after disposal and while a snowplow is already running.
            if (_isDisposed || _viewModel.IsMachineRunning) return;
            _viewModel.ForceCallSnowplow();
        }

        public void SetSnowEnabled(bool isEnabled)
        {
            _viewModel.IsSnowEnabled = isEnabled;
        }

        public double GetDefaultSoundVolume()
        {
            return _config.SoundVolume;
        }

        public SimplifiedMainViewModel GetViewModel()
        {
            return _viewModel;
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;

            _engine?.Dispose();
            _renderer?.Dispose();
            _soundService?.Dispose();
            _viewModel?.Dispose();
            _machineBitmap?.Dispose();
        }

        private SKBitmap LoadMachineBitmap()
        {
            try
            {
                // Picks the image the same way as the sound: Tank gets the tank image, and
                // anything else gets the ship image.
                string imagePath = _config.SnowPlowVehicle == SnowPlowVehicleType.Tank
                    ? _config.TankImagePath
                    : _config.ShipImagePath;

                // Resolves the path as a WPF resource URI; a missing resource or any exception
                // below leads to the drawn fallback bitmap.
                var resourceInfo = System.Windows.Application.GetResourceStream(new Uri(imagePath, UriKind.RelativeOrAbsolute));
                if (resourceInfo == null)
                    throw new FileNotFoundException($"Resource not found: {imagePath}");

                // Copies into a seekable memory stream and rewinds it so that SKBitmap.Decode
                // reads from the start.
                using var stream = new MemoryStream();
                resourceInfo.Stream.CopyTo(stream);
                stream.Position = 0;

                return SKBitmap.Decode(stream);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[Snow] Ошибка загрузки изображения: {ex.Message}");
                return CreateFallbackMachineBitmap();
            }
        }

        /// <summary>
        /// Draws a 250 by 180 dark gray rectangle, a black rectangle spanning x 200 to 240 and y 50
        /// to 130, and two black circles of radius 20 centred at (60, 150) and (180, 150).
        /// </summary>
        private SKBitmap CreateFallbackMachineBitmap()
        {
            const int width = 250;
            const int height = 180;

            var bitmap = new SKBitmap(width, height, false);
            using var canvas = new SKCanvas(bitmap);

            using var paint = new SKPaint
            {
                Color = SKColors.DarkGray
            };

            canvas.Clear(SKColors.Transparent);
            canvas.DrawRect(0, 0, width, height, paint);

            paint.Color = SKColors.Black;
            canvas.DrawRect(200, 50, 40, 80, paint);
            canvas.DrawCircle(60, 150, 20, paint);
            canvas.DrawCircle(180, 150, 20, paint);

            return bitmap;
        }
    }
}
