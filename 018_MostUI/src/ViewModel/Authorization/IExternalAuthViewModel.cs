/*
 * Contract for a closable dialog view model with a settable Url, whose Close takes a flag saying
 * whether its dialog should close too.
 */
using Talritra.Application.Interfaces;
using Most.UI.Interfaces;
using System;

namespace Most.UI.ViewModel.Authorization
{
    public interface IExternalAuthViewModel : IViewModelBase, IClosableDialog
    {
        Uri Url { get; set; }
        void Close(bool needToCloseDialog);
    }
}
