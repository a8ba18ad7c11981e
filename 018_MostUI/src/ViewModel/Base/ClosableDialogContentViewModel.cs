/*
 * Dialog content view model: content asks its host to close by raising RequestClose with a
 * MessageBoxResult that defaults to Cancel, and the host reports closing through DialogClosed.
 */
#nullable disable
using System;
using System.Windows;
using Most.UI.Helpers.Infrastructure.MVVM;
using Most.UI.Interfaces;

namespace Most.UI.ViewModel.Base
{
    public class ClosableDialogContentViewModel : ViewModelBase, IClosableDialog
    {
        public MessageBoxResult DialogResult { get; set; }

        public event EventHandler<MessageBoxResult> RequestClose;
        public event EventHandler DialogClosed;

        public void OnRequestClose(MessageBoxResult result = MessageBoxResult.Cancel)
        {
            RequestClose?.Invoke(this, result);
        }

        public void OnDialogClosed()
        {
            DialogClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
