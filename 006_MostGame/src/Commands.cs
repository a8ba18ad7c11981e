/*
 * Exposes one shared instance of each routed command as an ICommand. Each instance is created once
 * when the class initializes. Bindings and handlers are matched to a routed command by instance,
 * so they must use these properties.
 */
using System.Windows.Input;
using Most.Game.Command;

namespace Most.Game
{
    public static class Commands
    {
        public static ICommand AutoDetectClientsCommand { get; } = new AutoDetectClientsCommand();
        public static ICommand ActivateClientCommand { get; } = new ActivateClientCommand();
        public static ICommand AppendClientCommand { get; } = new AppendClientCommand();
        public static ICommand ExcludeClientCommand { get; } = new ExcludeClientCommand();
        public static ICommand Play { get; } = new Play();
        public static ICommand InstallClient { get; } = new InstallClient();
    }
}
