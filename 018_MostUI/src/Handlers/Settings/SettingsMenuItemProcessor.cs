/*
 * Turns the generic settings menu selection into the command for one page. The constructor binds
 * SettingsMenuCommands.SelectItem to a handler. The handler reads the selected MenuItemModel's
 * name and runs the matching specific command, for example SelectUpdatesItem or
 * SelectTraceRouteItem.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Most.UI.Commands;
using Most.UI.Model;
using Talritra.Application.Handler;

namespace Most.UI.Handlers.Settings
{
    /// <summary>
    /// Обработчик выбора пунктов меню настроек
    /// </summary>
    public class SettingsMenuItemProcessor : WindowHandler
    {
        #region Constructors
        public SettingsMenuItemProcessor()
        {
            Bindings = new List<CommandBinding>
            {
                new CommandBinding(SettingsMenuCommands.SelectItem, OnItemMenuSelected)
            };
        }
        #endregion

        #region Event Handlers
        private void OnItemMenuSelected(object sender, ExecutedRoutedEventArgs e)
        {
            // Parameters other than a menu item model are ignored; an unknown name does nothing.
            if (e.Parameter is MenuItemModel item)
            {
                switch (item.Name)
                {
                    case SettingsMenuModel.Names.Settings:
                        // The page commands are run with a null parameter; the selected item
                        // itself is not passed on.
                        SettingsMenuCommands.SelectSettingsItem.Execute(null);
                        break;

                    case SettingsMenuModel.Names.Updates:
                        SettingsMenuCommands.SelectUpdatesItem.Execute(null);
                        break;

                    case SettingsMenuModel.Names.Information:
                        SettingsMenuCommands.SelectInformationItem.Execute(null);
                        break;

                    case SettingsMenuModel.Names.TraceRoute:
                        SettingsMenuCommands.SelectTraceRouteItem.Execute(null);
                        break;
                }
            }
        }
        #endregion
    }
}
