/*
 * Adds a settable CanDrag flag to the base dialog view model contract.
 */
namespace Most.UI.ViewModel
{
    public interface IDialogWindowViewModel : IDialogViewModelBase
    {
        bool CanDrag { get; set; }
    }
}
