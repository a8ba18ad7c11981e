/*
 * Places one stretching SkiaSharp element that ignores hit testing into a WPF panel, and forwards
 * a single paint callback and the panel's resize notifications. Both sizes read 0 and
 * AttachRenderer does nothing until InitializeHost has completed.
 */
using Most.WomensDayAnimation.Services.Core.Interfaces;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Most.WomensDayAnimation.Services.Core
{
	public class RibbonHostManager : IRibbonHostManager
	{
		private Panel _hostPanel;
		private SKElement _skiaElement;
		private EventHandler<SKPaintSurfaceEventArgs> _paintHandler;
		private bool _isDisposed;

		public event EventHandler SizeChanged;
		public double ActualWidth => _skiaElement?.ActualWidth ?? 0;
		public double ActualHeight => _skiaElement?.ActualHeight ?? 0;

		public async Task InitializeHost(Panel hostPanel)
		{
			if (_isDisposed)
				throw new ObjectDisposedException(nameof(RibbonHostManager));

			_hostPanel = hostPanel ?? throw new ArgumentNullException(nameof(hostPanel));

			// Setup runs through the panel's dispatcher because the panel and the new element
			// belong to the UI thread.
			await _hostPanel.Dispatcher.InvokeAsync(() =>
			{
				// Clearing first leaves the new element as the panel's only child.
				_hostPanel.Children.Clear();

				_skiaElement = new SKElement()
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

		public void AttachRenderer(Action<SKPaintSurfaceEventArgs> onPaint)
		{
			if (_skiaElement != null && onPaint != null)
			{
				// The wrapper is stored so DetachRenderer can remove the identical delegate
				// instance.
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
			if (_isDisposed)
				return;

			_isDisposed = true;

			// This code touches the panel without the dispatcher, so Dispose must run on the UI
			// thread; clearing the children also removes the drawing element.
			if (_hostPanel != null)
			{
				_hostPanel.SizeChanged -= OnSizeChanged;
				_hostPanel.Children.Clear();
			}

			_skiaElement = null;
			_hostPanel = null;
		}
	}
}
