using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Talritra.Application.Enums;

namespace Talritra.Application.Interfaces
{
    /// <summary>
    /// Shows message prompts, blocking or awaitable, and returns the chosen result.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Defaults are an OK button, an exclamation icon and no default or cancel result.
        /// </summary>
        MessageBoxResult Show(string message,
            string title,
            MessageBoxButton buttons = MessageBoxButton.OK,
            MessageBoxImage image = MessageBoxImage.Exclamation,
            MessageBoxResult defaultResult = MessageBoxResult.None,
            MessageBoxResult cancelResult = MessageBoxResult.None,
            IDictionary<MessageBoxResult, string> buttonLabels = null);

        Task<MessageBoxResult> ShowAsync(string message,
            string title,
            MessageBoxButton buttons = MessageBoxButton.OK,
            MessageBoxImage image = MessageBoxImage.Exclamation,
            MessageBoxResult defaultResult = MessageBoxResult.None,
            MessageBoxResult cancelResult = MessageBoxResult.None,
            IDictionary<MessageBoxResult, string> buttonLabels = null);

        /// <summary>
        /// Shows the message inside the main window instead of a separate window.
        /// </summary>
        Task<MessageBoxResult> ShowEmbeddedMessageBoxAsync(string message,
            string title,
            MessageBoxButton buttons = MessageBoxButton.OK,
            MessageBoxImage image = MessageBoxImage.Exclamation,
            DialogSizePack size = DialogSizePack.Medium);

        /// <summary>
        /// Shows the view model's view inside the main window; the result is the button or close
        /// request that ended it.
        /// </summary>
        Task<MessageBoxResult> ShowControlAsEmbeddedDialogAsync(IViewModelBase viewModel,
            DialogSizePack size = DialogSizePack.Medium,
            bool showTitlebar = false);

        /// <summary>
        /// Runs the action off the UI thread while a progress message covers the main window.
        /// </summary>
        Task ShowLoadingProgressAsync(Action progressAction, string message);

        /// <summary>
        /// Opens the view model's web page in a browser window.
        /// </summary>
        void ShowBrowserWindow(IViewModelBase viewModel);
    }
}
