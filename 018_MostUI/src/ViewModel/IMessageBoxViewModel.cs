using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Most.UI.Helpers.Classes;
using Talritra.Application.Interfaces;

namespace Most.UI.ViewModel
{
    /// <summary>
    /// A message with its buttons; ClickedButton holds the button that closed it.
    /// </summary>
    public interface IMessageBoxViewModel : IViewModelBase
    {
        string Message { get; set; }
        MessageBoxImage Image { get; set; }
        MessageBoxResult ClickedButton { get; }
        List<LabelledValue<MessageBoxResult>> ButtonList { get; }
        MessageBoxResult? DefaultButton { get; }
        MessageBoxResult? CancelButton { get; }
        ICommand ButtonClickedCommand { get; }
        ICommand CancelCommand { get; }
    }
}
