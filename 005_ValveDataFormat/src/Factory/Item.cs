/*
 * Finds an item by a dot-separated key path, going one level of children deeper for each segment;
 * the first key match wins at each level.
 */
using System.Collections.Generic;

namespace ValveDataFormat.Factory
{
    public static class Item
    {
        static readonly char[] Delimeters = new char[] { '.' };

        public static Model.Item Find(List<Model.Item> items, string path)
        {
            Model.Item result = null;

            foreach (string part in path.Split(Delimeters))
            {
                // Resetting here makes a segment with no match return null rather than the
                // previous level's item.
                result = null;

                foreach (Model.Item item in items)
                {
                    if (item.Key == part)
                    {
                        result = item;
                        break;
                    }
                }

                if (result == null)
                {
                    break;
                }

                items = result.Children;
            }

            return result;
        }
    }
}
