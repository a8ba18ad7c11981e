/*
 * Declares the routed command named AutoDetectClients, owned by the Window type.
 */
using System.Windows.Input;

namespace Most.Game.Command
{
    public class AutoDetectClientsCommand : RoutedCommand
    {
        public AutoDetectClientsCommand()
            : base("AutoDetectClients", typeof(System.Windows.Window))
        {
        }
    }
}
