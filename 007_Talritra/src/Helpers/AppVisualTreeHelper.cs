/*
 * Walks the WPF visual tree below an element depth first, yielding typed matches lazily.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Talritra.Helpers
{
    /// <summary>
    /// Searches the visual tree below an element, depth first.
    /// </summary>
    public static class AppVisualTreeHelper
    {
        /// <summary>
        /// The first descendant of type T, or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Returning on the first item ends the lazy walk there.
            foreach (T child in FindVisualChildren<T>(parent))
                return child;

            return null;
        }

        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            // A null parent yields nothing.
            if (parent == null)
                yield break;

            // Pre-order: each child comes before its own descendants, and the parent itself is not
            // yielded.
            for (int index = 0; index < VisualTreeHelper.GetChildrenCount(parent); index++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, index);

                if (child is T typed)
                    yield return typed;

                foreach (T descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }
    }
}
