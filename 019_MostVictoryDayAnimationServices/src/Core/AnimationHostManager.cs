using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SkiaSharp.Views.WPF;
using SkiaSharp.Views.Desktop;
using Most.VictoryDayAnimation.Services.Core.Interfaces;

namespace Most.VictoryDayAnimation.Services.Core;

/// <summary>
/// Manages WPF element creation and management for animation.
/// </summary>
public class AnimationHostManager : IAnimationHostManager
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
    /// Gets the WPF element for rendering.
    /// </summary>
    public object GetElement()
    {
        // This is null before InitializeHost finishes and after Dispose. The ! operator only
        // silences the compiler.
        return _skiaElement!;
    }

    /// <summary>
    /// Initializes the host manager with a WPF panel.
    /// </summary>
    public async Task InitializeHost(Panel hostPanel)
    {
        if (_isDisposed)
            throw new ObjectDisposedException(nameof(AnimationHostManager));

        // The panel is checked before its Dispatcher is used. Its existing children are then
        // removed, and the SKElement is added on the panel's own UI thread, so this may be awaited
        // from any thread.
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
        // The event is re-raised with empty args. Listeners read ActualWidth and ActualHeight,
        // which come from the SKElement rather than the panel.
        SizeChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Attaches a painting handler to the SKElement.
    /// </summary>
    public void AttachRenderer(Action<SKPaintSurfaceEventArgs> onPaint)
    {
        // Before the element exists, or with a null handler, attaching does nothing.
        if (_skiaElement != null && onPaint != null)
        {
            // The wrapper delegate is kept in a field because removing a freshly built lambda
            // would not match the subscribed one.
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
        // Before initialization or after Dispose, nothing is redrawn.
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
            // Unlike InitializeHost, this touches the panel directly, so it has to run on the
            // panel's UI thread.
            _hostPanel.SizeChanged -= OnSizeChanged;
            _hostPanel.Children.Clear();
        }

        // Once the element is cleared, ActualWidth and ActualHeight report 0 and GetElement
        // returns null.
        _skiaElement = null;
        _hostPanel = null;
    }
}
