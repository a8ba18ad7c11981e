using System.Windows;
using Most.UI.ViewModel;

namespace Most.UI.Helpers.Infrastructure.MVVM
{
    /// <summary>
    /// The view model of the standalone dialog window (DialogView): hosts the content view model in
    /// ActiveItem and closes its window when the content asks to close.
    /// </summary>
    public class DialogViewModel : DialogWindowViewModel
    {
        public DialogViewModel()
        {
            CanDrag = true;
        }
    }
}
