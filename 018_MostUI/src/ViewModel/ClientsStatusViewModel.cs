/*
 * Holds the first-start and has-clients flags for a clients status view, plus a continue command.
 * Running that command clears the first-start flag and then selects the main window's
 * Modifications menu item through NavigationMenuCommands.SelectItem.
 */
using System.Windows.Input;
using Microsoft.Xaml.Behaviors.Core;
using Most.Common.Enums.States;
using Most.Common.Utilites;
using Most.Engine.Model;
using Most.UI.Commands;
using Most.UI.Helpers.Infrastructure;
using Talritra.Application.ViewModel;
using Most.Game.Model;

namespace Most.UI.ViewModel
{
    public class ClientsStatusViewModel: Helpers.Infrastructure.MVVM.ViewModelBase
    {
        private bool isFirstStart = false;
        private bool hasClients;

        public ClientsStatusViewModel()
        {
            OnContinueClickCommand = new ActionCommand(OnContinueClick);
        }

        public bool IsFirstStart
        {
            get => isFirstStart;
            set => this.SetAndNotify(ref isFirstStart, value);
        }

        public bool HasClients
        {
            get => this.hasClients;
            set => this.SetAndNotify(ref this.hasClients, value);
        }
        
        public ICommand OnContinueClickCommand { get; }

        private void OnContinueClick()
        {
            // This is cleared before the menu selection, so the first-start state ends even if the
            // navigation that follows throws.
            IsFirstStart = false;
            NavigationMenuCommands.SelectItem.Execute(Context.MainView.MainWindow.Menu.Modifications);
        }

    }
}
