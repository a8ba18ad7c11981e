/*
 * Contract for a closable authentication dialog view model that can log out, exposes its
 * authentication state and user session, and offers an OnAuthenticated event.
 */
using Talritra.Application.Interfaces;
using Most.Common.Services;
using Most.UI.Interfaces;
using System;

namespace Most.UI.ViewModel.Authorization
{
    public interface IAuthenticationViewModel : IViewModelBase, IClosableDialog
    {
        void LogOut();

        event EventHandler OnAuthenticated;
        bool IsAuthenticated { get; }
        UserSession UserSession { get; }
    }
}
