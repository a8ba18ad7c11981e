/*
 * Loads a preview image from a URL and converts it to a 32-bit float grayscale bitmap. An empty
 * URL returns null, and any failure is logged and also returns null. Freezing the result makes it
 * immutable, so WPF lets other threads use it.
 */
namespace Most.UI.Helpers
{
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Talritra;
    using Talritra.Control.Helpers;
    
    public static class PreviewGrayscaleImageSourceHelper
    {
        public static BitmapSource GetGrayscaleImageSourceForPreview(string previewUrl)
        {
            try
            {
                if (string.IsNullOrEmpty(previewUrl)) { return null; }

                var previewResFormat = new FormatConvertedBitmap();
                previewResFormat.BeginInit();
                // A failed load or a failed cast ends in the catch below and yields null.
                previewResFormat.Source = (BitmapSource)ImageItemHelper.Load(previewUrl);
                previewResFormat.DestinationFormat = PixelFormats.Gray32Float;
                previewResFormat.EndInit();
                previewResFormat.Freeze();

                return previewResFormat;
            }
            catch (Exception ex)
            {
                Logger.Log($"Ошибка при формировании изображения для превью модификации", ex);
                return null;
            }
        }
    }
}
