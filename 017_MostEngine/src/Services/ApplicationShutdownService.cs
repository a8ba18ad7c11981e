/*
 * Decides what a shutdown request does by asking a supplied predicate whether to minimize to the
 * tray; if so, it passes the window from a supplied provider to a supplied action, and otherwise
 * it shuts down the WPF application.
 */
using System;
using System.Windows;

namespace Most.Engine.Services
{
    /// <summary>
    /// Service responsible for application shutdown requests.
    /// </summary>
    public class ApplicationShutdownService : IApplicationShutdownService
    {
        private readonly Func<Window> _mainWindowProvider;
        private readonly Action<Window> _minimizeToTrayAction;
        private readonly Func<bool> _shouldMinimizeToTrayProvider;

        public ApplicationShutdownService(
            Func<Window> mainWindowProvider,
            Func<bool> shouldMinimizeToTrayProvider,
            Action<Window> minimizeToTrayAction)
        {
            _mainWindowProvider = mainWindowProvider;
            _minimizeToTrayAction = minimizeToTrayAction;
            _shouldMinimizeToTrayProvider = shouldMinimizeToTrayProvider;
        }

        public void RequestShutdown()
        {
            // The predicate is called on every request, so its answer at that moment, not one
            // captured at construction, decides the outcome.
            bool minimizeToTray = _shouldMinimizeToTrayProvider();

            if (minimizeToTray)
            {
                Window mainWindow = _mainWindowProvider();
                if (mainWindow != null)
                {
                    _minimizeToTrayAction(mainWindow);
                    return;
                }
            }
            else
            {
                ForceShutdown();
            }
        }

        public void ForceShutdown()
        {
            // Application.Current is null when no WPF Application object exists, and the
            // null-conditional then makes this call do nothing.
            Application.Current?.Shutdown();
        }
    }
}
