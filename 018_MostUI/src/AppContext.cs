/*
 * Keeps the main view reachable from anywhere through a static weak reference, so holding it here
 * does not keep the view alive.
 */
using System;

namespace Most.UI
{
    public static class AppContext
    {
        private static WeakReference<MainView> _viewReference;

        public static void SetView(MainView view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            _viewReference = new WeakReference<MainView>(view);
        }

        public static MainView GetView()
        {
            if (_viewReference == null)
            {
                return null;
            }

            // Returns null when no view was ever set or when the view has been garbage-collected.
            _viewReference.TryGetTarget(out MainView result);
            return result;
        }
    }
}
