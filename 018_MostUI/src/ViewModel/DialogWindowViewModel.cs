/*
 * Window-hosted dialog: closing closes the view when it is a Window, and CanDrag is a bindable
 * flag that notifies on change.
 */
using System.Windows;

namespace Most.UI.ViewModel
{
    /// <inheritdoc cref="IDialogWindowViewModel"/>
    public class DialogWindowViewModel : DialogViewModelBase, IDialogWindowViewModel
    {
        private bool _canDrag;

        /// <inheritdoc />
        public bool CanDrag
        {
            get => _canDrag;
            set => SetAndNotify(ref _canDrag, value);
        }

        /// <inheritdoc />
        public override void CloseDialog()
        {
            // If the view is not a Window, or is not set, the call does nothing.
            if (this.View is Window window)
            {
                window.Close();
            }
        }
    }
}
