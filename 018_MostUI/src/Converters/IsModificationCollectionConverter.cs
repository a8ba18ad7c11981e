/*
 * Turns a ModificationItemModel into the flat list from SelectedModificationsHelper.GetPlainList,
 * which is imported through using static. Null, unset or any other type of value gives null. The
 * conversion is one-way.
 */
using Most.UI.Model;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using static Most.UI.Helpers.SelectedModificationsHelper;

namespace Most.UI.Converters
{
    public class IsModificationCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is null || value == DependencyProperty.UnsetValue)
            {
                return null;
            }

            if (value is not ModificationItemModel item)
            {
                return null;
            }

            var selected = GetPlainList(item);


            return selected;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
