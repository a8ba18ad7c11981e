/*
 * Window handler binding the maximize-or-restore and minimize commands to its current window,
 * toggling the window state along with its frame settings.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Talritra.Application.Handler.Decorator
{
    public class ButtonsPanel: WindowHandler
    {
        public ButtonsPanel()
        {
            Bindings = new List<CommandBinding> {
                {
                    new CommandBinding(Commands.MaximizeOrRestoreWindowCommand,
                                       OnMaximizeOrRestoreWindow)
                },
                {
                    new CommandBinding(Commands.MinimizeWindowCommand,
                                       OnMinimizeWindow)
                }
            };
        }

        private void OnMaximizeOrRestoreWindow(object sender, ExecutedRoutedEventArgs e)
        {
            // With no window attached yet, the command does nothing.
            if (Window == null) return;
            switch(Window.WindowState)
            {
                // Going to maximized switches the style to SingleBorderWindow only for the state
                // change and then back to None, disables resizing and adds a 7-unit border.
                case WindowState.Normal:
                    Window.WindowStyle = WindowStyle.SingleBorderWindow;
                    Window.WindowState = WindowState.Maximized;
                    Window.WindowStyle = WindowStyle.None;
                    Window.ResizeMode = ResizeMode.NoResize;
                    Window.BorderThickness = new Thickness(7);
                    break;
                // Restoring undoes those settings: resizing allowed, zero border, style None. A
                // minimized window matches neither case and is left alone.
                case WindowState.Maximized:
                    Window.WindowStyle = WindowStyle.None;
                    Window.WindowState = WindowState.Normal;
                    Window.ResizeMode = ResizeMode.CanResize;
                    Window.BorderThickness = new Thickness(0);
                    break;
            }
        }
        private void OnMinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            if (Window.WindowState != WindowState.Minimized)
                    Window.WindowState = WindowState.Minimized;
        }
    }
}
