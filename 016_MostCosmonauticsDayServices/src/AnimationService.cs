/*
 * Runs a rocket launch animation with sound inside a WPF panel. The constructor builds the volume
 * controller, a sound service that starts muted, the flame, smoke and rocket parts, the engine,
 * the Skia renderer and the view model. It loads one rocket bitmap that the engine and renderer
 * share, and it starts preloading the sound in the background. StartAsync adds an SKElement to the
 * host panel and hooks CompositionTarget.Rendering. Each frame advances the view model and
 * repaints, and each paint renders the view model's state. Engine completion or StopAsync unhooks
 * the loop and removes the element, and Dispose unsubscribes and releases the parts.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using SkiaSharp.Views.WPF;
using Most.CosmonauticsDay.Config;
using Most.CosmonauticsDay.Services.Core.Interfaces;
using Most.CosmonauticsDay.Services.Rendering;
using Most.CosmonauticsDay.ViewModels;
using Most.CosmonauticsDay.Services.Rocket;
using Most.CosmonauticsDay.Services.Smoke;
using Most.CosmonauticsDay.Services.Flame;
using Most.CosmonauticsDay.Services.Sound;
using Most.CosmonauticsDay.Services.Engine;

namespace Most.CosmonauticsDay.Services
{
    /// <summary>
    /// Сервис управления анимацией
    /// </summary>
    public class AnimationService : IAnimationService, IDisposable
    {
        private Panel _hostPanel;
        private SKElement _skElement;
        private readonly AnimationConfig _config;
        private readonly ISkRenderer _renderer;
        private readonly MainViewModel _viewModel;
        private readonly IAnimationEngine _engine;
        private readonly IVolumeController _volumeController;
        private readonly ISoundService _soundService;
        /// <summary>
        /// Wall-clock time of the previous frame, used to compute each frame's delta.
        /// </summary>
        private DateTime _lastUpdateTime;
        private bool _isDisposed;
        /// <summary>
        /// Gates OnRendering. StartRenderLoop sets it, and StopAsync, OnEngineCompleted and Dispose
        /// clear it.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Owned here and disposed in Dispose, while the engine and renderer draw from the same
        /// instance.
        /// </summary>
        private SkiaSharp.SKBitmap _rocketBitmap;

        public event Action AnimationCompleted;

        public AnimationService(AnimationConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));

            _volumeController = new VolumeController();
            _volumeController.SetBaseVolume(_config.SoundVolume);

            _soundService = new SoundService();
            // Sound starts silent, and the real level arrives later through
            // OnEffectiveVolumeChanged.
            _soundService.SetVolume(0);

            var flameController = new FlameColorController(_config.FlameColors);
            var smokeEmitter = new SmokeEmitter();
            var rocketService = new RocketService(_config, smokeEmitter, flameController);

            _engine = new AnimationEngine(rocketService, flameController, _soundService, _volumeController);
            _renderer = new SkRenderer(_config);
            _viewModel = new MainViewModel(_config, _engine);

            // Never null when no exception escapes, because a load failure yields a gray fallback
            // bitmap.
            _rocketBitmap = LoadRocketBitmap();
            _engine.Initialize(_config, _rocketBitmap);
            _renderer.SetRocketBitmap(_rocketBitmap);

            _volumeController.EffectiveVolumeChanged += OnEffectiveVolumeChanged;
            _engine.RocketStateChanged += OnRocketStateChanged;
            _engine.AnimationCompleted += OnEngineCompleted;

            // Fire-and-forget: construction does not wait for the sound to load.
            PreloadSoundAsync();
        }

        public async System.Threading.Tasks.Task StartAsync(Panel hostPanel)
        {
            if (_isDisposed)
                throw new ObjectDisposedException(nameof(AnimationService));

            // A second StartAsync while an element is attached does nothing.
            if (_skElement != null)
                return;

            _hostPanel = hostPanel ?? throw new ArgumentNullException(nameof(hostPanel));

            // The element must exist before the loop starts. Otherwise OnRendering falls back to
            // an 800x600 size.
            await InitializeSkiaElement();
            StartRenderLoop();
            _viewModel.Start();

            _skElement?.InvalidateVisual();
        }

        public async System.Threading.Tasks.Task StopAsync()
        {
            if (_isDisposed)
                return;

            // The loop is stopped before the element is removed, so no frame touches a detached
            // element.
            _isRunning = false;
            CompositionTarget.Rendering -= OnRendering;

            if (_hostPanel == null)
                return;

            // The element is detached on the panel's dispatcher, and the view model is stopped
            // only after that completes.
            await _hostPanel.Dispatcher.InvokeAsync(() =>
            {
                if (_skElement == null)
                    return;

                _skElement.PaintSurface -= OnPaintSurface;
                _hostPanel.Children.Remove(_skElement);
                _skElement = null;
            });

            _viewModel.Stop();
        }

        public void SetAnimationEnabled(bool isEnabled)
        {
            _viewModel.IsAnimationEnabled = isEnabled;
        }

        public void SetWindowVisibility(bool isVisible)
        {
            _volumeController.SetWindowVisibility(isVisible);
        }

        public MainViewModel GetMainViewModel()
        {
            return _viewModel;
        }

        public double GetDefaultSoundVolume()
        {
            return _config.SoundVolume;
        }

        private async System.Threading.Tasks.Task InitializeSkiaElement()
        {
            await _hostPanel.Dispatcher.InvokeAsync(() =>
            {
                // Removes every existing child of the host panel, not only an earlier SKElement.
                _hostPanel.Children.Clear();
                // Stretches to fill the panel and takes no mouse input. Because IgnorePixelScaling
                // is false, the surface is sized in device pixels, which is why the DPI scale is
                // passed to the renderer.
                _skElement = new SKElement
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    IgnorePixelScaling = false,
                    IsHitTestVisible = false
                };
                _skElement.PaintSurface += OnPaintSurface;
                _hostPanel.Children.Add(_skElement);
            });
        }

        private void StartRenderLoop()
        {
            // Resetting the timestamp keeps the idle time before start out of the first delta.
            _lastUpdateTime = DateTime.Now;
            _isRunning = true;
            CompositionTarget.Rendering += OnRendering;
        }

        private void OnRendering(object sender, EventArgs e)
        {
            if (!_isRunning || _isDisposed)
                return;

            var now = DateTime.Now;
            // Delta has a 1 ms floor. Two ticks with the same DateTime.Now give 0.001, and a
            // 2-second stall gives 2.0.
            double deltaTime = Math.Max(0.001, (now - _lastUpdateTime).TotalSeconds);
            _lastUpdateTime = now;

            // If the element is already gone, an 800x600 size is used instead.
            double actualWidth = _skElement?.ActualWidth ?? 800;
            double actualHeight = _skElement?.ActualHeight ?? 600;

            // Before layout the size is zero, so the update is skipped, but the timestamp has
            // already advanced.
            if (actualWidth <= 0 || actualHeight <= 0)
                return;

            _viewModel.Update(deltaTime, actualWidth, actualHeight);
            _skElement?.InvalidateVisual();
        }

        private void OnPaintSurface(object sender, SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs e)
        {
            if (_isDisposed || _skElement == null)
                return;

            SkiaSharp.SKCanvas canvas = e.Surface.Canvas;
            SkiaSharp.SKImageInfo info = e.Info;

            if (info.Width <= 0 || info.Height <= 0)
                return;

            // Cleared to transparent so the panel behind shows through.
            canvas.Clear(SkiaSharp.SKColors.Transparent);

            PresentationSource source = PresentationSource.FromVisual(_skElement);
            // M11 and M22 of TransformToDevice are the DPI scale factors, for example 1.5 at 144
            // DPI. The factor is 1.0 when the element has no presentation source.
            double dpiScaleX = source?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
            double dpiScaleY = source?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;

            var state = _viewModel.GetState();
            _renderer.Render(canvas, dpiScaleX, dpiScaleY, state);
        }

        private void OnEffectiveVolumeChanged(double volume)
        {
            if (_isDisposed)
                return;
            // Volume is the base volume while the window is visible and 0 while hidden.
            _soundService.SetVolume(volume);
        }

        private void OnRocketStateChanged(bool isActive)
        {
        }

        private void PreloadSoundAsync()
        {
            // No preload when sound is disabled or no path is configured.
            if (!_config.EnableSound || _config.EngineSoundPath == null)
                return;

            // Runs on the thread pool, and AudioService.LoadAsync marshals the player work to the
            // application dispatcher. The result is only traced.
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    bool loaded = await _soundService.LoadAsync(_config.EngineSoundPath);
                    Trace.WriteLine($"[Service] Sound preloaded: {loaded}");
                }
                catch (Exception ex)
                {
                    // Nested try so that a failing trace call cannot escape the background task.
                    try { Trace.WriteLine($"[Service] Preload error: {ex.Message}"); } catch { }
                }
            });
        }

        private SkiaSharp.SKBitmap LoadRocketBitmap()
        {
            try
            {
                // RelativeOrAbsolute accepts both pack URIs and relative resource paths.
                var resourceInfo = Application.GetResourceStream(new Uri(_config.RocketImagePath, UriKind.RelativeOrAbsolute));
                if (resourceInfo == null)
                    throw new System.IO.FileNotFoundException($"Resource not found: {_config.RocketImagePath}");

                using (var ms = new System.IO.MemoryStream())
                {
                    // The stream is copied into memory and rewound so that Decode reads from the
                    // first byte.
                    resourceInfo.Stream.CopyTo(ms);
                    ms.Position = 0;
                    return SkiaSharp.SKBitmap.Decode(ms);
                }
            }
            catch (Exception ex)
            {
                try { Trace.WriteLine($"[Service] Load error: {ex.Message}"); } catch { }
                // Any exception during lookup, copy or decode ends in the fallback image.
                return CreateFallbackBitmap();
            }
        }

        private SkiaSharp.SKBitmap CreateFallbackBitmap()
        {
            // Dimensions come from the configured rocket size truncated to int, so 120.7 becomes
            // 120.
            var fallback = new SkiaSharp.SKBitmap((int)_config.RocketWidth, (int)_config.RocketHeight);
            using (var canvas = new SkiaSharp.SKCanvas(fallback))
            using (var paint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColors.Gray, IsAntialias = true })
            {
                canvas.Clear(SkiaSharp.SKColors.Transparent);
                // The rectangle covers the whole bitmap, so the result is solid gray.
                canvas.DrawRect(0, 0, fallback.Width, fallback.Height, paint);
            }
            return fallback;
        }

        private void OnEngineCompleted()
        {
            _isRunning = false;
            CompositionTarget.Rendering -= OnRendering;

            // The field is nulled at once, so OnRendering and OnPaintSurface see null even before
            // the queued removal runs.
            SKElement elementToRemove = _skElement;
            _skElement = null;

            if (elementToRemove != null && _hostPanel != null)
            {
                // Not awaited, so removal happens later on the panel's dispatcher.
                _hostPanel.Dispatcher.InvokeAsync(() =>
                {
                    elementToRemove.PaintSurface -= OnPaintSurface;
                    _hostPanel.Children.Remove(elementToRemove);
                });
            }

            // Raised synchronously, possibly before the queued removal has executed.
            AnimationCompleted?.Invoke();
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            _isRunning = false;

            // Handlers are detached before the parts are disposed, so no callback reaches a
            // disposed object.
            CompositionTarget.Rendering -= OnRendering;
            _volumeController.EffectiveVolumeChanged -= OnEffectiveVolumeChanged;
            _engine.RocketStateChanged -= OnRocketStateChanged;
            _engine.AnimationCompleted -= OnEngineCompleted;

            // Each disposal is wrapped on its own, so one failure does not skip the rest.
            try { _engine?.Dispose(); } catch { }
            try { _renderer?.Dispose(); } catch { }
            try { _viewModel?.Dispose(); } catch { }
            try { _rocketBitmap?.Dispose(); } catch { }
        }
    }
}
