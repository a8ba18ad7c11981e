using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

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
    }
}
