/*
 * Adds a settable SemaphoreSlim, CloseDialogSemaphore, to the base dialog view model contract.
 */
using System.Threading;

namespace Most.UI.ViewModel
{
    public interface IDialogControlViewModel : IDialogViewModelBase
    {
        SemaphoreSlim CloseDialogSemaphore { get; set; }
    }
}
