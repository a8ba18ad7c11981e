/*
 * Disposable contract for async setup inside a WPF panel, attaching and detaching one paint
 * callback, repaint requests, and size values with a change event.
 */
using SkiaSharp.Views.Desktop;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Most.WomensDayAnimation.Services.Core.Interfaces
{
	public interface IRibbonHostManager : IDisposable
	{
		Task InitializeHost(Panel hostPanel);
		void AttachRenderer(Action<SKPaintSurfaceEventArgs> onPaint);
		void DetachRenderer();
		void InvalidateVisual();
		double ActualWidth { get; }
		double ActualHeight { get; }
		event EventHandler SizeChanged;
	}
}
