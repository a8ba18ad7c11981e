/*
 * Draws an animated garland over a WPF panel with SkiaSharp. StartAsync puts a stretched SKElement
 * into the panel, has the animation service lay out segments for it, prepares render resources,
 * and then hooks CompositionTarget.Rendering. Each frame advances the animation and a visibility
 * fade, then invalidates the element. The element's paint handler passes the current bulbs and the
 * fade level to the render service. Panel resizes are forwarded to the animation service, and
 * StopAsync unhooks everything and removes the element.
 */
using Most.NewYearAnimation.Config;
using Most.NewYearAnimation.Services.Animation;
using Most.NewYearAnimation.Services.Rendering;
using Most.NewYearAnimation.Services.Texture;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Most.NewYearAnimation.Services
{
    public class GarlandCoordinator : IGarlandService, IDisposable
    {
        private readonly IAnimationService _animationService;
        private readonly IRenderService _renderService;
        private readonly GarlandConfig _config;
        private SKElement _skiaElement;
        private Panel _hostPanel;
        private bool _isDisposed;
        /// <summary>
        /// Serves only as a running flag: GetState reports running while it exists and has not been
        /// cancelled.
        /// </summary>
        private CancellationTokenSource _animationCts;
        private DateTime _lastUpdateTime;
        /// <summary>
        /// The drawn fade level in 0..1; each frame eases it toward 1 or 0 according to _isVisible.
        /// </summary>
        private float _visibility = 1f;
        private bool _isVisible = true;

        /// <summary>
        /// The coordinator builds its own texture cache, animation service and render service from
        /// the config; a null config throws.
        /// </summary>
        public GarlandCoordinator(GarlandConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));

            var textureService = new TextureCacheService();
            _animationService = new AnimationService(_config);
            _renderService = new RenderService(textureService, _config);
        }

        /// <summary>
        /// The order matters, because the element and segments must exist before the frame loop
        /// starts invalidating and painting.
        /// </summary>
        public async Task StartAsync(Panel hostPanel)
        {
            if (_isDisposed)
                throw new ObjectDisposedException(nameof(GarlandCoordinator));

            if (hostPanel == null)
                throw new ArgumentNullException(nameof(hostPanel));

            _hostPanel = hostPanel;

            // Инициализация SkiaSharp элемента
            await InitializeSkiaElementAsync();

            // Предварительная загрузка ресурсов
            PrepareResources();

            // Запуск анимации
            StartAnimationLoop();
        }

        private async Task InitializeSkiaElementAsync()
        {
            // InvokeAsync moves the element work onto the panel's UI thread, and the await waits
            // for it to finish.
            await _hostPanel.Dispatcher.InvokeAsync(() =>
            {
                // Удаляем старый элемент
                var oldElement = _hostPanel.Children.OfType<SKElement>().FirstOrDefault();
                // Only the first SKElement already in the panel is removed, and its paint handler
                // is unhooked before the new element is added.
                if (oldElement != null)
                {
                    oldElement.PaintSurface -= OnPaintSurface;
                    _hostPanel.Children.Remove(oldElement);
                }

                // Создаем новый элемент
                _skiaElement = new SKElement
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                    IgnorePixelScaling = false,
                    IsHitTestVisible = false
                };

                // The new element stretches over the panel and has hit testing off, so it covers
                // the panel without taking mouse input.
                _skiaElement.PaintSurface += OnPaintSurface;
                _hostPanel.Children.Add(_skiaElement);

                // Настраиваем анимацию
                _animationService.InitializeSegments(_hostPanel);
                // Segments are laid out once the element is in the panel; later resizes reach the
                // animation service through OnHostPanelSizeChanged.
                _hostPanel.SizeChanged += OnHostPanelSizeChanged;
            });
        }

        private void PrepareResources()
        {
            // Предварительная загрузка текстур
            _renderService.PrepareResources();
        }

        /// <summary>
        /// CompositionTarget.Rendering fires on the UI thread once per WPF frame. The CTS is not
        /// passed to the loop and only marks the coordinator as running.
        /// </summary>
        private void StartAnimationLoop()
        {
            _animationCts = new CancellationTokenSource();
            _lastUpdateTime = DateTime.Now;

            // Запускаем анимацию
            CompositionTarget.Rendering += OnCompositionTargetRendering;
        }

        private void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            UpdateAnimation();
            // The ?. skips the repaint once StopAsync has cleared the element.
            _skiaElement?.InvalidateVisual();
        }

        private void UpdateAnimation()
        {
            var now = DateTime.Now;
            // Frame time is measured with wall-clock DateTime.Now, so a stalled frame produces one
            // large deltaTime.
            var deltaTime = (now - _lastUpdateTime).TotalSeconds;
            _lastUpdateTime = now;

            // Анимация видимости
            float targetVisibility = _isVisible ? 1f : 0f;
            // Eases toward the target by deltaTime × 3 of the remaining gap. At 60 fps t is about
            // 0.05, so hiding from 1 gives 0.95, then 0.9025. Any frame of a third of a second or
            // more clamps t to 1 and jumps straight to the target.
            _visibility = MathHelper.Lerp(_visibility, targetVisibility, (float)(deltaTime * 3));

            // Обновляем анимированные лампочки
            _animationService.UpdateAnimation(deltaTime);
        }

        /// <summary>
        /// Skips drawing on a zero-sized surface or when visibility is below 0.01; otherwise it
        /// clears to transparent and renders the current bulbs at the surface's pixel size.
        /// </summary>
        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            var info = e.Info;


            // Проверяем корректность размеров
            if (info.Width <= 0 || info.Height <= 0)
            {
                return;
            }

            // Проверяем видимость
            if (_visibility < 0.01f)
            {
                return;
            }

            // Очищаем canvas
            canvas.Clear(SKColors.Transparent);

            // Проверяем видимость
            if (_visibility < 0.01f)
            {
                return;
            }

            // Получаем анимированные лампочки
            var animatedBulbs = _animationService.GetAnimatedBulbs();

            // Отрисовываем
            _renderService.Render(canvas, _visibility, animatedBulbs, info.Width, info.Height);
        }

        /// <summary>
        /// Reads the element's size rather than the size in the event. Only the concrete
        /// AnimationService receives UpdateSize; the as-cast skips any other IAnimationService
        /// implementation.
        /// </summary>
        private void OnHostPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_hostPanel == null || _skiaElement == null) return;

            float width = (float)_skiaElement.ActualWidth;
            float height = (float)_skiaElement.ActualHeight;

            if (width > 0 && height > 0)
            {
                (_animationService as AnimationService)?.UpdateSize(width, height);
                _skiaElement.InvalidateVisual();
            }
        }

        /// <summary>
        /// Does nothing after Dispose, or when StartAsync has never set a panel. Nulling the CTS
        /// makes GetState report that the garland is not running.
        /// </summary>
        public async Task StopAsync()
        {
            if (_isDisposed || _hostPanel == null)
                return;

            // Останавливаем CTS
            _animationCts?.Cancel();
            _animationCts?.Dispose();
            _animationCts = null;

            // Очищаем элементы
            await _hostPanel.Dispatcher.InvokeAsync(() =>
            {
                CompositionTarget.Rendering -= OnCompositionTargetRendering;

                if (_hostPanel != null)
                {
                    _hostPanel.SizeChanged -= OnHostPanelSizeChanged;
                }

                if (_skiaElement != null)
                {
                    _skiaElement.PaintSurface -= OnPaintSurface;
                    _hostPanel.Children.Remove(_skiaElement);
                    _skiaElement = null;
                }
            });

            // Удаляем обработчик рендеринга
            try
            {
                // This removal runs on the calling thread; removing a handler that is not attached
                // has no effect.
                CompositionTarget.Rendering -= OnCompositionTargetRendering;
            }
            catch
            {
                // Игнорируем
            }
        }

        public void SetVisible(bool visible)
        {
            // Sets only the target; the drawn fade reaches it over the following frames in
            // UpdateAnimation.
            _isVisible = visible;
            _animationService.SetVisible(visible);
        }

        public void SetMode(int mode)
        {
            _animationService.SetMode(mode);
        }

        public GarlandState GetState()
        {
            // IsVisible and CurrentMode come from the animation service, not from _isVisible.
            var state = _animationService.GetState();
            return new GarlandState
            {
                IsRunning = _animationCts != null && !_animationCts.IsCancellationRequested,
                IsVisible = state.IsVisible,
                CurrentMode = state.CurrentMode
            };
        }

        /// <summary>
        /// Releases the render service and removes the frame and paint handlers, but leaves the
        /// element in the panel. StopAsync returns at once after Dispose, so call it before Dispose.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            _isDisposed = true;
            CompositionTarget.Rendering -= OnCompositionTargetRendering;
            if (_skiaElement != null)
                _skiaElement.PaintSurface -= OnPaintSurface;
            _renderService?.Dispose();
        }

        // Вспомогательный класс для математики
        private static class MathHelper
        {
            public static float Lerp(float a, float b, float t)
            {
                // Clamping t keeps a long frame from overshooting: a = 1, b = 0, t = 0.05 gives
                // 0.95, while t = 2 is clamped to 1 and gives 0.
                t = Math.Max(0f, Math.Min(1f, t));
                return a + (b - a) * t;
            }
        }
    }
}
