using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SkiaSharp.Views.WPF;
using SkiaSharp.Views.Desktop;
using Most.VictoryDayAnimation.Services.Core.Interfaces;

namespace Most.VictoryDayAnimation.Services.Core;

/// <summary>
/// Manages Skia element lifecycle for the bottom flag ribbon.
/// </summary>
public class RibbonHostManager : IRibbonHostManager
{
    private Panel? _hostPanel;
    private SKElement? _skiaElement;
    private EventHandler<SKPaintSurfaceEventArgs>? _paintHandler;
    private bool _isDisposed;

    /// <summary>
    /// Gets the current width of the host element.
    /// </summary>
    public double ActualWidth => _skiaElement?.ActualWidth ?? 0;

    /// <summary>
    /// Gets the current height of the host element.
    /// </summary>
    public double ActualHeight => _skiaElement?.ActualHeight ?? 0;

    /// <summary>
    /// Event raised when the host element size changes.
    /// </summary>
    public event EventHandler? SizeChanged;

    /// <summary>
    /// Initializes the host manager with a WPF panel.
    /// </summary>
    public async Task InitializeHost(Panel hostPanel)
    {
        if (_isDisposed)
            throw new ObjectDisposedException(nameof(RibbonHostManager));

        // A null panel throws before the dispatcher is reached. The panel's current children are
        // replaced by the single Skia element.
        _hostPanel = hostPanel ?? throw new ArgumentNullException(nameof(hostPanel));

        // Create SKElement on UI thread
        await _hostPanel.Dispatcher.InvokeAsync(() =>
        {
            // Clear existing children
            _hostPanel.Children.Clear();

            // Create SkiaSharp rendering element
            _skiaElement = new SKElement
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                IgnorePixelScaling = false
            };

            // Make the element non-hit-testable so clicks on transparent background pass through
            _skiaElement.IsHitTestVisible = false;

            // Add to panel
            _hostPanel.Children.Add(_skiaElement);

            // Subscribe to size changed event
            _hostPanel.SizeChanged += OnSizeChanged;
        });
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The event carries no size. Subscribers read ActualWidth and ActualHeight, which reflect
        // the element, not the panel.
        SizeChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Attaches a painting handler to the SKElement.
    /// </summary>
    public void AttachRenderer(Action<SKPaintSurfaceEventArgs> onPaint)
    {
        // Calling this before InitializeHost has completed leaves no handler attached.
        if (_skiaElement != null && onPaint != null)
        {
            // The exact delegate instance is kept so DetachRenderer can unsubscribe it, since an
            // equal-looking lambda would not be removed.
            _paintHandler = (_, e) => onPaint(e);
            _skiaElement.PaintSurface += _paintHandler;
        }
    }

    /// <summary>
    /// Detaches the painting handler from the SKElement.
    /// </summary>
    public void DetachRenderer()
    {
        if (_skiaElement != null && _paintHandler != null)
        {
            _skiaElement.PaintSurface -= _paintHandler;
            _paintHandler = null;
        }
    }

    /// <summary>
    /// Forces element to redraw.
    /// </summary>
    public void InvalidateVisual()
    {
        // After Dispose the element is null, so this call does nothing.
        _skiaElement?.InvalidateVisual();
    }

    /// <summary>
    /// Releases all resources used by the host manager.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        _isDisposed = true;

        // Unsubscribe from events
        if (_hostPanel != null)
        {
            // This accesses panel children without going through the dispatcher, so Dispose must
            // be called on the panel's UI thread.
            _hostPanel.SizeChanged -= OnSizeChanged;
            _hostPanel.Children.Clear();
        }

        // After this, ActualWidth and ActualHeight fall back to 0.
        _skiaElement = null;
        _hostPanel = null;
    }
}
