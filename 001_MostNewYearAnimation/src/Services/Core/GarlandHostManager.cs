/*
 * Places one SkiaSharp SKElement inside a WPF Panel and exposes it as a drawing surface.
 * InitializeHost must run first: on the panel's UI thread it empties the panel, adds the element
 * and begins forwarding the panel's size changes through SizeChanged. AttachRenderer and
 * DetachRenderer add and remove one paint callback, InvalidateVisual asks for a repaint, and
 * Dispose unhooks the panel and empties it.
 */
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Most.NewYearAnimation.Services.Core
{
    /// <summary>
    /// 光带画布宿主管理器实现 - 规则1: 只负责WPF画布宿主管理
    /// </summary>
    public class GarlandHostManager : IGarlandHostManager, IDisposable
    {
        private Panel _hostPanel;
        private SKElement _skiaElement;
        private bool _isDisposed;
        /// <summary>
        /// Keeps the exact wrapper delegate, because removing a freshly built lambda from
        /// PaintSurface would not match the subscribed one.
        /// </summary>
        private EventHandler<SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs> _paintHandler;

        /// <summary>
        /// Reports 0 before InitializeHost or after Dispose, because the element is null then.
        /// </summary>
        public double ActualWidth => _skiaElement?.ActualWidth ?? 0;
        public double ActualHeight => _skiaElement?.ActualHeight ?? 0;

        public event EventHandler SizeChanged;

        public async Task InitializeHost(Panel hostPanel)
        {
            if (_isDisposed) throw new ObjectDisposedException(nameof(GarlandHostManager));
            
            _hostPanel = hostPanel ?? throw new ArgumentNullException(nameof(hostPanel));

            // WPF elements may only be touched on their dispatcher thread, so element creation and
            // panel changes run there and the task completes once they are done.
            await _hostPanel.Dispatcher.InvokeAsync(() =>
            {
                _hostPanel.Children.Clear();

                _skiaElement = new SKElement
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    IgnorePixelScaling = false,
                    IsHitTestVisible = false
                };

                _hostPanel.Children.Add(_skiaElement);
                _hostPanel.SizeChanged += OnSizeChanged;
            });
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        public void AttachRenderer(Action<SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs> onPaint)
        {
            // Before InitializeHost the element is null, so the callback is silently not attached.
            if (_skiaElement != null && onPaint != null)
            {
                _paintHandler = (_, e) => onPaint(e);
                _skiaElement.PaintSurface += _paintHandler;
            }
        }

        public void DetachRenderer()
        {
            if (_skiaElement != null && _paintHandler != null)
            {
                _skiaElement.PaintSurface -= _paintHandler;
                _paintHandler = null;
            }
        }

        public void InvalidateVisual()
        {
            _skiaElement?.InvalidateVisual();
        }

        public void Dispose()
        {
            // Repeated Dispose calls return at once.
            if (_isDisposed) return;
            
            _isDisposed = true;

            if (_hostPanel != null)
            {
                // Unsubscribes first so the panel no longer holds a reference to this manager,
                // then removes the canvas.
                _hostPanel.SizeChanged -= OnSizeChanged;
                _hostPanel.Children.Clear();
            }

            _skiaElement = null;
            _hostPanel = null;
        }
    }
}
