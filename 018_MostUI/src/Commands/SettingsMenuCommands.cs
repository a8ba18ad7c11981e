/*
 * Holds shared instances of the settings sub-menu commands and chooses the first settings page.
 * Initialize opens the general settings page. Argument.Process maps a startup argument to a page:
 * the trace-route constant opens trace route, and anything else, null included, opens settings.
 */
using Talritra;

using Most.UI.Commands.SettingsCommands;

using System.Windows.Input;

using CopyTraceRouteToClipboard = Most.UI.Commands.SettingsCommands.CopyTraceRouteToClipboard;

namespace Most.UI.Commands
{
    public static class SettingsMenuCommands
    {
        public static ICommand SelectItem { get; } = new SelectItem();
        public static ICommand SelectInformationItem { get; } = new SelectInformationItem();
        public static ICommand SelectSettingsItem { get; } = new SelectSettingsItem();
        public static ICommand SelectUpdatesItem { get; } = new SelectUpdatesItem();
        public static ICommand SelectTraceRouteItem { get; } = new SelectTraceRouteItem();

        public static ICommand CopyTraceRouteToClipboard { get; } = new CopyTraceRouteToClipboard();

        public static void Initialize()
        {
            SelectSettingsItem.Execute(null);
        }

        public static class Argument
        {
            public static void Process(string argument)
            {
                switch (argument)
                {
                    // The label is the same constant that the diagnosis command passes on, so both
                    // sides stay in step when it changes.
                    case Factories.Settings.TraceRouteFactory.Route.Tracing.Argument:
                        SelectTraceRouteItem.Execute(null);
                        break;

                    default:
                        SelectSettingsItem.Execute(null);
                        break;
                }
            }
        }
    }
}
