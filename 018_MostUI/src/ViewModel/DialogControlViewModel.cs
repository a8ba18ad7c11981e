/*
 * Closes the dialog by releasing a semaphore that the code showing the dialog can wait on; when no
 * semaphore has been assigned, closing does nothing.
 */
namespace Most.UI.ViewModel
{
    using System.Threading;

    /// <inheritdoc cref="IDialogControlViewModel"/>
    public class DialogControlViewModel : DialogViewModelBase, IDialogControlViewModel
    {
        /// <inheritdoc />
        public SemaphoreSlim CloseDialogSemaphore { get; set; }

        /// <inheritdoc />
        public override void CloseDialog()
        {
            if (this.CloseDialogSemaphore is not null)
            {
                this.CloseDialogSemaphore.Release();
            }
        }
    }
}
