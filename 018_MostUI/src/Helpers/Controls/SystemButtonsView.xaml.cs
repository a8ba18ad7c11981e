/*
 * Code-behind for a window's system buttons. While the control is loaded, it attaches a
 * ButtonsPanel to the hosting window and clears it on unload. It also answers the close-window
 * command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talritra.Application;
using Talritra.Application.Handler.Decorator;
using Most.UI.View;

namespace Most.UI.Helpers.Controls
{
    public partial class SystemButtonsView : UserControl
    {
        #region Data

        private readonly ButtonsPanel _handler;

        #endregion

        #region Constructors

        public SystemButtonsView()
        {
            InitializeComponent();

            _handler = new ButtonsPanel();

            // Close is always enabled, but it acts only when the host window is a MainWindowView,
            // which decides how to close.
            CommandBindings.Add(new CommandBinding(Talritra.Application.Commands.CloseWindowCommand, ExecuteCloseWindow, CanExecuteCloseWindow));
        }

        #endregion

        #region Event handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // GetWindow returns null when the control is not inside a window.
            _handler.Window = Window.GetWindow(this);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _handler.Window = null;
        }

        private void ExecuteCloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            if (Window.GetWindow(this) is MainWindowView window)
            {
                window.HandleCloseCommand();
            }
        }

        private void CanExecuteCloseWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion
    }
}
