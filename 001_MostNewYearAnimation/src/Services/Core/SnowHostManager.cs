/*
 * Places one SkiaSharp SKElement inside a WPF Panel for snow drawing and exposes the element
 * itself through GetElement. InitializeHost must run first: on the panel's UI thread it empties
 * the panel, adds the element and starts forwarding panel size changes as SizeChanged.
 * AttachRenderer and DetachRenderer manage one paint callback, InvalidateVisual requests a
 * repaint, and Dispose unhooks the panel and empties it.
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
    /// 雪花画布宿主管理器实现 - 规则1: 只负责WPF画布宿主管理
    /// </summary>
    public class SnowHostManager : ISnowHostManager, IDisposable
    {
        private Panel _hostPanel;
        private SKElement _skiaElement;
        private bool _isDisposed;
        /// <summary>
        /// Stores the exact delegate that was subscribed so DetachRenderer can remove that same
        /// instance; a new lambda would not match.
        /// </summary>
        private EventHandler<SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs> _paintHandler;

        /// <summary>
        /// Both sizes read 0 until InitializeHost has created the element and again after Dispose.
        /// </summary>
        public double ActualWidth => _skiaElement?.ActualWidth ?? 0;
        public double ActualHeight => _skiaElement?.ActualHeight ?? 0;

        public event EventHandler SizeChanged;

        /// <summary>
        /// Returns null before InitializeHost and after Dispose.
        /// </summary>
        public object GetElement() => _skiaElement;

        public async Task InitializeHost(Panel hostPanel)
        {
            if (_isDisposed) throw new ObjectDisposedException(nameof(SnowHostManager));
            
            _hostPanel = hostPanel ?? throw new ArgumentNullException(nameof(hostPanel));

            // The work runs on the panel's dispatcher because WPF elements belong to their UI
            // thread; the returned task finishes after the element is in place.
            await _hostPanel.Dispatcher.InvokeAsync(() =>
            {
                // Clearing first leaves the canvas as the only child of the panel.
                _hostPanel.Children.Clear();
                
                _skiaElement = new SKElement
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    IgnorePixelScaling = false,
                    IsHitTestVisible = false
                };

                _hostPanel.Children.Add(_skiaElement); // 先把控件放进容器
                _hostPanel.SizeChanged += OnSizeChanged; // 再监听宽高变化
            });
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        public void AttachRenderer(Action<SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs> onPaint)
        {
            // If the host is not yet initialized or the callback is null, nothing is attached and
            // no error is raised.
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
            // Guards against a second Dispose repeating the teardown.
            if (_isDisposed) return;
            
            _isDisposed = true;

            if (_hostPanel != null)
            {
                // Removing the handler stops the panel from keeping this manager reachable, then
                // the canvas is taken out of the panel.
                _hostPanel.SizeChanged -= OnSizeChanged;
                _hostPanel.Children.Clear();
            }

            _skiaElement = null;
            _hostPanel = null;
        }
    }
}
