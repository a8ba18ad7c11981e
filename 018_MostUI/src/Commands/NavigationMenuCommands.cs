/*
 * Holds one shared instance of each main-menu command behind static properties, created once on
 * first use. Bindings that name these properties therefore share the command objects and their
 * CanExecute logic.
 */
using Most.UI.Commands.NavigationCommands;

using System.Windows.Input;

using SelectClientsItem = Most.UI.Commands.NavigationCommands.SelectClientsItem;
using SelectDiagnosisItem = Most.UI.Commands.NavigationCommands.SelectDiagnosisItem;
using SelectModificationsItem = Most.UI.Commands.NavigationCommands.SelectModificationsItem;
using SelectSettingsItem = Most.UI.Commands.NavigationCommands.SelectSettingsItem;

namespace Most.UI.Commands
{
    public static class NavigationMenuCommands
    {
        public static ICommand SelectItem { get; } = new SelectItem();

        public static ICommand SelectClientsItem { get; } = new SelectClientsItem();
        public static ICommand SelectModificationsItem { get; } = new SelectModificationsItem();
        public static ICommand SelectSettingsItem { get; } = new SelectSettingsItem();
        public static ICommand SelectDiagnosisItem { get; } = new SelectDiagnosisItem();
    }
}
