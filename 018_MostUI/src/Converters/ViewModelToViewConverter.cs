using System;
using System.Globalization;
using System.Windows.Data;
using Talritra;
using Most.UI.Helpers.Infrastructure.MVVM;

namespace Most.UI.Converters
{
    /// <summary>
    /// Shows a view model through its view: the view manager builds the view named after it and
    /// binds it. Null stays null.
    /// </summary>
    public class ViewModelToViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            return ServiceLocator.GetService<IViewManager>().CreateAndBindViewForModel(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
