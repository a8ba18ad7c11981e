/*
 * Converts a value whose string form names a PlatformType into that member's localized name. Null,
 * or a string that does not parse, gives null. Enum.TryParse also accepts numeric strings, so "0"
 * parses to the value 0.
 */
using Talritra.Model;

using System;
using System.Globalization;
using System.Windows.Data;

namespace Most.UI.Converters
{
    public class PlatformTypeToLocalizedNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is null)
            {
                return null;
            }

            if (Enum.TryParse(value.ToString(), out PlatformType type))
            {
                var name = type.LocalizedName();

                return name;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
