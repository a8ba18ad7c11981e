/*
 * Exposes one shared instance of each modifications routed command as a static property. Each
 * instance is created once when the class is first used, so every binding that names a property
 * gets the same command object.
 */
using Most.UI.Commands.Modifications;

using System.Windows.Input;

namespace Most.UI.Commands
{
    public static class ModificationsCommands
    {
        public static ICommand InstallModifications { get; } = new Install();
        public static ICommand UninstallModifications { get; } = new Uninstall();

        public static ICommand SelectModifications { get; } = new Select();
        public static ICommand DeselectModifications { get; } = new Deselect();

        public static ICommand CopyModificationsToClipboard { get; } = new CopyToClipboard();

        public static ICommand ContinueModifications { get; } = new Continue();
    }
}
