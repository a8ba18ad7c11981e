/*
 * Treats two modification items as equal when their names match ignoring case under the invariant
 * culture. Set operations such as Except can then match items that come from different trees but
 * carry the same name.
 */
namespace Most.UI.Helpers.Comparers
{
    using System;
    using System.Collections.Generic;

    using UI.Model;

    public class NameComparer : IEqualityComparer<ModificationItemModel>
    {
        public int GetHashCode(ModificationItemModel item)
        {
            if (item == null)
            {
                return 0;
            }
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(item.Name);
        }

        public bool Equals(ModificationItemModel x1, ModificationItemModel x2)
        {
            // Two nulls, or the same object twice, count as equal before any name is read.
            if (ReferenceEquals(x1, x2))
            {
                return true;
            }
            if (x1 == null || x2 == null)
            {
                return false;
            }
            // For example, "Sight" and "SIGHT" are equal here, and GetHashCode above gives them
            // the same hash.
            return x1.Name.Equals(x2.Name, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
