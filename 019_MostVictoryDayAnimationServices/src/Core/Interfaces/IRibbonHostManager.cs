using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using SkiaSharp.Views.Desktop;

namespace Most.VictoryDayAnimation.Services.Core.Interfaces;

/// <summary>
/// Manages Skia element lifecycle for the bottom flag ribbon.
/// </summary>
public interface IRibbonHostManager : IDisposable
{
    /// <summary>
    /// Initializes the host manager with a WPF panel.
    /// </summary>
    Task InitializeHost(Panel hostPanel);

    /// <summary>
    /// Attaches a painting handler to the SKElement.
    /// </summary>
    void AttachRenderer(Action<SKPaintSurfaceEventArgs> onPaint);

    /// <summary>
    /// Detaches the painting handler from the SKElement.
    /// </summary>
    void DetachRenderer();

    /// <summary>
    /// Forces element to redraw.
    /// </summary>
    void InvalidateVisual();

    /// <summary>
    /// Gets the current width of the host element.
    /// </summary>
    double ActualWidth { get; }

    /// <summary>
    /// Gets the current height of the host element.
    /// </summary>
    double ActualHeight { get; }

    /// <summary>
    /// Event raised when the host element size changes.
    /// </summary>
    event EventHandler? SizeChanged;
}
