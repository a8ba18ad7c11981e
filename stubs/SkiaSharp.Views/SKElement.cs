// Stand-in for SkiaSharp.Views.WPF.SKElement (package not served): a FrameworkElement that raises
// PaintSurface on a SkiaSharp surface drawn straight into a WriteableBitmap it shows.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp.Views.Desktop;

namespace SkiaSharp.Views.WPF
{
    public class SKElement : FrameworkElement
    {
        private WriteableBitmap _bitmap;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public bool IgnorePixelScaling { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            double scaleX = 1, scaleY = 1;
            // With IgnorePixelScaling this stub keeps scale 1 and draws a bitmap at DIP size that
            // WPF then stretches, while SkiaSharp's SKElement keeps a device-pixel bitmap and
            // scales the canvas instead.
            if (!IgnorePixelScaling && PresentationSource.FromVisual(this)?.CompositionTarget is CompositionTarget target)
            {
                scaleX = target.TransformToDevice.M11;
                scaleY = target.TransformToDevice.M22;
            }

            int width = (int)(ActualWidth * scaleX);
            int height = (int)(ActualHeight * scaleY);
            if (width <= 0 || height <= 0 || Visibility != Visibility.Visible)
                return;

            if (_bitmap == null || _bitmap.PixelWidth != width || _bitmap.PixelHeight != height)
                _bitmap = new WriteableBitmap(width, height, 96 * scaleX, 96 * scaleY, PixelFormats.Pbgra32, null);

            var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            _bitmap.Lock();
            try
            {
                using (var surface = SKSurface.Create(info, _bitmap.BackBuffer, _bitmap.BackBufferStride))
                {
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                    surface.Canvas.Flush();
                }
                _bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            }
            finally
            {
                _bitmap.Unlock();
            }

            drawingContext.DrawImage(_bitmap, new Rect(0, 0, ActualWidth, ActualHeight));
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }
    }
}
