/*
 * Base contract for dialog view models: a settable size, the active inner view model, a cancel
 * command, and a settable flag for whether the theme change is visible.
 */
using Talritra.Application.Enums;
using Talritra.Application.Interfaces;
using System.Windows.Input;

namespace Most.UI.ViewModel
{
    public interface IDialogViewModelBase : IViewModelBase
    {
        DialogSizePack Size 
        { get; set; }
        IViewModelBase ActiveItem
        { get; }
        ICommand CancelCommand
        { get; }
        bool IsThemeChangeVisible
        { get; set; }
    }
}
