/*
 * Contract for showing and hiding a dialog view model and a toner overlay whose visibility it
 * exposes.
 */
using Most.UI.ViewModel;

namespace Most.UI.Interfaces
{
    public interface IHasDialogControl
    {
        void ShowDialog(IDialogViewModelBase dialogViewModel);
        void HideDialog();
        bool IsTonerVisible { get; set; }
        void ShowToner();
        void HideToner();
    }
}
