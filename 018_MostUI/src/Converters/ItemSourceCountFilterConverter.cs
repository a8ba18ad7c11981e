/*
 * Caps a collection for display. The values are the collection, an optional int limit that
 * defaults to 50, and a placeholder item. Above the limit it returns the first limit minus one
 * items plus the placeholder, so 120 items with limit 10 give 9 items and the placeholder. A
 * collection at or under the limit comes back unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Most.UI.Converters
{
    public class ItemSourceCountFilterConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            var collection = value[0] as ICollection;
            if (collection is null)
            {
                return value;
            }

            var visibleItemsCount = 50;
            if (value[1] is not null)
            {
                if (value[1] is int val)
                {
                    visibleItemsCount = val;
                }
            }

            // A non-collection first value, or a limit below 1, returns the whole values array
            // rather than a list.
            if (visibleItemsCount < 1)
            {
                return value;
            }

            if (collection.Count <= visibleItemsCount)
            {
                return collection;
            }

            var filteredItems = new List<object>();
            var query = collection.Cast<object>().Take(visibleItemsCount - 1).Concat(new[] { value[2] });
            filteredItems.AddRange(query);

            return filteredItems;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
