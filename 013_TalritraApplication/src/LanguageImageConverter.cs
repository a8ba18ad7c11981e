/*
 * Turns a bound value into an image by looking it up in Language.LanguageImages through
 * ImageItemHelper.Select. Converting back is not supported.
 */
using System;
using System.Windows.Data;
using Talritra.Control.Helpers;
using Talritra.Application.Properties;

namespace Talritra.Application
{
  public class LanguageImageConverter : IValueConverter
  {
    #region IValueConverter
    public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
    {
      return ImageItemHelper.Select(Language.LanguageImages, value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
    #endregion
  }
}
