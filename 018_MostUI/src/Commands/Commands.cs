/*
 * Exposes static commands for XAML to bind to: copying text to the clipboard, opening the
 * authentication view model as an embedded dialog, and minimizing, maximizing or restoring, and
 * closing the main window. The dialog service, the current application and the window are looked
 * up through ServiceLocator on each access rather than kept in fields. Every command property
 * builds a new RelayCommand each time it is read.
 */
using Talritra.Application.Interfaces;
using Most.UI.ViewModel.Authorization;
using System.Windows.Input;
using Talritra.Application.Enums;
using Talritra;
using Most.UI.Helpers;
using Talritra.Application;
using Most.UI.Helpers.Infrastructure;
using RelayCommand = Most.UI.Helpers.Infrastructure.RelayCommand;
using Most.UI.View;
using Most.Common.Helpers;
using System.Windows;
using System.Threading.Tasks;

namespace Most.UI.Commands
{
    public static class Commands
    {
        private static IDialogService _dialogService => ServiceLocator.GetService<IDialogService>();

        public static ICommand CopyTextToClipboardCommand => new RelayCommand<string>(CopyTextToClipboard);

        private static void CopyTextToClipboard(string text)
        {
            ClipboardHelper.SetTextSafe(text);
        }

        /// <summary>
        /// Execution is allowed only while the main view's application is in the Done state.
        /// </summary>
        public static RelayCommand<IAuthenticationViewModel> AuthorizeClickCommand => new RelayCommand<IAuthenticationViewModel>(async vm => await AuthorizeAsync(vm),  vm => CanAuthorize(vm));

        /// <summary>
        /// Returns false when MainView is null, when its Application is null, or when the state is
        /// anything other than Done; only all three checks passing enables the command.
        /// </summary>
        private static bool CanAuthorize(IAuthenticationViewModel vm)
        {
            if (Context.MainView?.Application == null)
                return false;

            if (Context.MainView.Application.State != Background.Application.Model.States.Done)
                return false;

            return true;
        }

        public static async Task AuthorizeAsync(IAuthenticationViewModel vm)
        {
            // An already authenticated model gets the ExragSmall dialog size; otherwise the dialog
            // opens at MediumLarge.
            var size = vm.IsAuthenticated ? DialogSizePack.ExragSmall : DialogSizePack.MediumLarge;
            await _dialogService.ShowControlAsEmbeddedDialogAsync(vm, size);
        }
    }

    public static class SystemCommands
    {
        private static CurrentApplication _currentApp => ServiceLocator.GetService<CurrentApplication>();

        /// <summary>
        /// Null when the current application, its main window wrapper or the window itself is
        /// missing. The chain is evaluated again on every use.
        /// </summary>
        private static Window Window => _currentApp?.MainWindow?.Window;

        public static ICommand MinimizeWindowCommand => new RelayCommand(MinimizeWindow);
        public static ICommand CloseWindowCommand => new RelayCommand(CloseWindow);
        public static ICommand MaximizeOrRestoreWindowCommand => new RelayCommand(MaximizeOrRestoreWindow);

        private static void CloseWindow()
        {
            // Closing goes through the main window view's own handler; any other window type, or
            // no window, leaves things as they are.
            if (Window is not MainWindowView window) return;
            window.HandleCloseCommand();
        }
        private static void MaximizeOrRestoreWindow()
        {
            if (Window == null) return;

            // Normal becomes maximized and maximized becomes normal. A minimized window matches
            // neither case and is left alone.
            switch (Window.WindowState)
            {
                case WindowState.Normal:
                    WindowStateHelper.Maximize(Window);
                    break;
                case WindowState.Maximized:
                    WindowStateHelper.Normalize(Window);
                    break;
            }
        }
        private static void MinimizeWindow()
        {
            // Minimizing is requested only when the window is not minimized already.
            if (Window.WindowState != WindowState.Minimized)
            {
                WindowStateHelper.Minimize(Window);
            }
        }
    }
}
