/*
 * Looks up strings in the running WPF application's resources, falling back to the key when there
 * is no string resource, formats them, and loads images from relative URIs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Talritra
{
    public static class Resources
    {
        public static readonly string[] BreakLines = new string[] { "\n", Environment.NewLine };

        public static readonly char[] Slashes = new char[] { '\\', '/' };

        /// <summary>
        /// Returns the key itself when it is null or empty, when no application is running, or when
        /// the resource is missing or not a string.
        /// </summary>
        public static string Message(string key)
        {
            object resource = Application.Current?.Resources[key];

            return string.IsNullOrEmpty(key)
                ? key
                : resource is string resourceString
                    ? resourceString
                    : key;
        }

        /// <summary>
        /// When the key has no string resource, the key itself becomes the format string.
        /// </summary>
        public static string Format(string key, object value)
        {
            return string.Format(Message(key), value);
        }

        public static string Format(string key, object value1, object value2)
        {
            return string.Format(Message(key), value1, value2);
        }

        public static string Format(string key, object value1, object value2, object value3)
        {
            return string.Format(Message(key), value1, value2, value3);
        }

        public static class  StringFormat
        {
            /// <summary>
            /// Same fallback as the outer Message, written with as and ??, but an empty key is
            /// looked up like any other.
            /// </summary>
            public static string Message(string key)
            {
                return Application.Current?.Resources[key] as string ?? key;
            }
        }

        public static class Images
        {
            /// <summary>
            /// A null path returns a BitmapImage that was never initialized; any other path is
            /// resolved as a relative URI.
            /// </summary>
            public static BitmapImage Load(string path)
            {
                BitmapImage bitmapImage = new BitmapImage();
                if (path != null)
                {
                    bitmapImage.BeginInit();
                    bitmapImage.UriSource = new Uri(path, UriKind.Relative);
                    bitmapImage.EndInit();
                }

                return bitmapImage;
            }
        }
    }
}
