/*
 * Contract for a closable dialog view model that carries a settable message text.
 */
using Talritra.Application.Interfaces;
using Most.UI.Interfaces;

namespace Most.UI.ViewModel
{
    public interface IStartAlertViewModel : IViewModelBase, IClosableDialog
    {
        string Message { get; set; }
    }
}
