/*
 * Maps a WindowState to a Visibility for WPF bindings: Maximized gives Collapsed, and any other
 * value, including null or a value that is not a WindowState, gives Visible. Converting back is
 * not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Talritra.Application
{
  public class CollapsedWindowStateConverter : IValueConverter
  {
    #region IValueConverter
    public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo culture)
    {
      var visibility = Visibility.Visible;

      if (value is WindowState && (WindowState)value == WindowState.Maximized)
      {
        visibility = Visibility.Collapsed;
      }

      return visibility;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
    #endregion
  }
}
