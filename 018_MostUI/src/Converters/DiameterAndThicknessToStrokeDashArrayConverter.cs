/*
 * Turns a circle's diameter and stroke thickness into a dash pattern that draws three quarters of
 * the circumference and leaves a quarter gap. The lengths are divided by thickness because WPF
 * dash entries are in stroke-thickness units. Example: diameter 20 and thickness 2 give dashes of
 * about 23.56 and 7.85. Too few inputs, or inputs that do not parse, give a single zero entry.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Most.UI.Converters
{
    public class DiameterAndThicknessToStrokeDashArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2
                || !double.TryParse(values[0].ToString(), out var diameter)
                || !double.TryParse(values[1].ToString(), out var thickness))
            {
                return new DoubleCollection(new double[1]);
            }

            double perimeter = Math.PI * diameter;
            double fullPerimeter = perimeter * 0.75;
            double remainingPerimeter = perimeter - fullPerimeter;

            var x = new DoubleCollection(new double[] { fullPerimeter / thickness, remainingPerimeter / thickness });

            return x;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
