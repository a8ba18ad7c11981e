/*
 * Routes the navigation menu's SelectItem command to the screen named by the chosen item. Most
 * names forward to a dedicated navigation command. Calendar and Presets instead put a view
 * straight into the main window's content. Choosing Clients also starts client auto-detection when
 * no real client is known yet.
 */
using System.Windows.Input;
using Most.UI.Commands;
using Most.UI.Model;
using static Most.Game.Commands;
using Talritra.Application.Handler;
using System.Collections.Generic;
using Talritra;
using Most.UI.View;
using Most.UI.ViewModel.Presets;
using Most.UI.Helpers.Infrastructure.MVVM;

namespace Most.UI.Handlers.Menu
{
    /// <summary>
    /// Обработчик выбора пунктов навигационного меню
    /// </summary>
    public class MenuItemHandler : WindowHandler
    {
        #region Constructors
        /// <summary>
        /// Инициализация полей
        /// </summary>
        public MenuItemHandler()
        {
            // Only SelectItem is bound; the handler acts only when the command parameter is a
            // MenuItemModel.
            Bindings = new List<CommandBinding>
            {
                new CommandBinding(NavigationMenuCommands.SelectItem, OnItemMenuSelected)
            };
        }
        #endregion

        /// <summary>
        /// Created on the first Presets selection and reused, so each later selection binds a new
        /// view to the same view model and keeps its state.
        /// </summary>
        private PresetsViewModel presets;

        #region Event Handlers
        private void OnItemMenuSelected(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is MenuItemModel item)
            {
                // Names not listed below are ignored.
                switch (item.Name)
                {
                    case "Menu.Item.Clients":

                        NavigationMenuCommands.SelectClientsItem.Execute(null);

                        var clients = Context.MainView.Clients.Model;

                        // Detection runs for a null list, an empty list, or a single client whose
                        // active entry is empty. For example, one placeholder client counts as
                        // none.
                        if ((clients == null) || (clients.Count == 0) || ((clients.Count == 1) && (clients.Active.IsEmpty)))
                        {
                            AutoDetectClientsCommand.Execute(null);
                        }
                        break;

                    case "Menu.Item.Modifications":

                        NavigationMenuCommands.SelectModificationsItem.Execute(null);
                        break;

                    case "Menu.Item.Calendar":

                        // The calendar is not reached through a navigation command, so the menu
                        // entry is marked active here.
                        Context.MainView.MainWindow.Menu.Calendar.IsActive = true;
                        Context.MainView.MainWindow.Context = ServiceLocator.GetService<CalendarView>();
                        break;

                    case "Menu.Item.Presets":

                        Context.MainView.MainWindow.Context = ServiceLocator.GetService<IViewManager>().CreateAndBindViewForModel(presets ??= new PresetsViewModel());
                        break;

                    case "Menu.Item.Settings":

                        NavigationMenuCommands.SelectSettingsItem.Execute(null);
                        break;

                    case "Menu.Item.Diagnosis":

                        NavigationMenuCommands.SelectDiagnosisItem.Execute(null);
                        break;
                }
            }
        }
        #endregion
    }
}
