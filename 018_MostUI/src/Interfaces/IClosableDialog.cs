/*
 * Contract for a dialog that is asked to close with a MessageBoxResult and that signals once it
 * has closed.
 */
using System;
using System.Windows;

namespace Most.UI.Interfaces
{
    public interface IClosableDialog
    {
        event EventHandler<MessageBoxResult> RequestClose;
        event EventHandler DialogClosed;

        MessageBoxResult DialogResult { get; set; }
        /// <summary>
        /// A caller that passes no result requests the close with Cancel.
        /// </summary>
        void OnRequestClose(MessageBoxResult result = MessageBoxResult.Cancel);
        void OnDialogClosed();
    }
}
