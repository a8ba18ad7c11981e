/*
 * Negates a bool in both directions for bindings. A non-bool value gives true when converting and
 * false when converting back, so null converts to true but converts back to false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Most.UI.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                var flag = (bool)value;
                return !flag;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                var flag = (bool)value;
                return !flag;
            }

            return false;
        }
    }
}
