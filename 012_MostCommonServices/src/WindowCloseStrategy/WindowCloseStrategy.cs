using System.Windows;

namespace Most.Common.Services.WindowCloseStrategy
{
    /// <summary>
    /// Decides what closing the main window does: with the tray icon on, the close button hides the
    /// window to the tray; every other close (exit from the tray, end of the Windows session) exits.
    /// </summary>
    public class WindowCloseStrategy : IWindowCloseStrategy
    {
        public WindowCloseActionResult DetermineCloseAction(bool trayIconEnabled, bool closeButtonClicked = false)
        {
            return trayIconEnabled && closeButtonClicked
                ? WindowCloseActionResult.MinimizeToTray
                : WindowCloseActionResult.Exit;
        }

        /// <summary>
        /// The window stays open but leaves the taskbar; only the tray icon brings it back.
        /// </summary>
        public void MinimizeToTray(Window window)
        {
            window.WindowState = WindowState.Minimized;
            window.ShowInTaskbar = false;
        }

        public void MinimizeToTaskbar(Window window)
        {
            window.WindowState = WindowState.Minimized;
            window.ShowInTaskbar = true;
        }

        public void RestoreFromTray(Window window)
        {
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }

            window.ShowInTaskbar = true;
            window.Show();
            window.Activate();
        }
    }
}
