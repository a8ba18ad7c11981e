/*
 * Declares how a WPF window's close is resolved from tray settings, and moves windows between tray
 * and taskbar.
 */
using System.Windows;

namespace Most.Common.Services.WindowCloseStrategy
{
    public interface IWindowCloseStrategy
    {
        /// <summary>
        /// Callers that omit closeButtonClicked pass false.
        /// </summary>
        WindowCloseActionResult DetermineCloseAction(bool trayIconEnabled, bool closeButtonClicked = false);
        void MinimizeToTray(Window window);
        void MinimizeToTaskbar(Window window);
        void RestoreFromTray(Window window);
    }
    
    public enum WindowCloseActionResult
    {
        Exit,
        MinimizeToTray,
        Cancel
    }
}
