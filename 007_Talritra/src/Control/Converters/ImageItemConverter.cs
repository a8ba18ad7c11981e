using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Talritra.Control.Converters
{
    /// <summary>
    /// Picks an image by key for multi-value bindings: the first value is the key, the optional
    /// second one the index into that key's images.
    /// </summary>
    public static class ImageItemConverter
    {
        public static BitmapImage Load(string path) => Resources.Images.Load(path);

        /// <summary>
        /// Null when the key is unknown or the index is out of range.
        /// </summary>
        public static object Select(Dictionary<string, List<BitmapImage>> images, object[] values)
        {
            string key = values?.FirstOrDefault()?.ToString();
            int index = values != null && values.Length > 1 && values[1] is int value ? value : 0;

            if (key != null && images.TryGetValue(key, out List<BitmapImage> list) && index >= 0 && index < list.Count)
                return list[index];

            return null;
        }
    }
}
