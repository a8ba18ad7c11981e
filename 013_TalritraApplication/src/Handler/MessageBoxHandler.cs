/*
 * Window handler for dialogs. It forwards plain message boxes to the registered IDialogService,
 * and it shows a custom message box element with OK and Cancel bound to caller-given handlers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Talritra.Application.Interfaces;

namespace Talritra.Application.Handler
{
    public class MessageBoxHandler : WindowHandler
    {
        protected IDialogService _dialogService => ServiceLocator.GetService<IDialogService>();

        /// <summary>
        /// Other dialog options take the service's defaults.
        /// </summary>
        public MessageBoxResult ShowDialog(string message, string title, MessageBoxButton buttons, MessageBoxImage image)
            => _dialogService.Show(message, title, buttons, image);
        public async Task<MessageBoxResult> ShowDialogAsync(string message, string title, MessageBoxButton buttons, MessageBoxImage image)
            => await _dialogService.ShowAsync(message, title, buttons, image);

        public void Show(UIElement messageBox, ExecutedRoutedEventHandler onOk, ExecutedRoutedEventHandler onCancel)
        {
            // Assigning Bindings first detaches any earlier OK and Cancel pair from the window, so
            // repeated calls leave only the latest handlers bound.
            Bindings = new List<CommandBinding>
            {
                {
                    new CommandBinding(Commands.OK, onOk)
                },
                {
                    new CommandBinding(Commands.Cancel, onCancel)
                }
            };
            Show(messageBox);
        }
    }
}
