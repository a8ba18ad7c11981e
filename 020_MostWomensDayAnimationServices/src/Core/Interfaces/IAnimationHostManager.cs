/*
 * Disposable contract for putting a drawing surface into a WPF panel, attaching and detaching one
 * paint callback, requesting repaints, and reporting size and size changes.
 */
using SkiaSharp.Views.Desktop;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Most.WomensDayAnimation.Services.Core.Interfaces
{
	public interface IAnimationHostManager : IDisposable
	{
		Task InitializeHost(Panel hostPanel);
		void AttachRenderer(Action<SKPaintSurfaceEventArgs> onPaint);
		void DetachRenderer();
		void InvalidateVisual();
		double ActualWidth { get; }
		double ActualHeight { get; }
		event EventHandler SizeChanged;
		object GetElement();
	}
}
