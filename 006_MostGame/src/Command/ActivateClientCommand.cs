/*
 * Declares the routed command named ActivateClient, owned by the Window type.
 */
using System.Windows.Input;

namespace Most.Game.Command
{
    public class ActivateClientCommand : RoutedCommand
    {
        public ActivateClientCommand()
            : base("ActivateClient", typeof(System.Windows.Window))
        {
        }
    }
}
