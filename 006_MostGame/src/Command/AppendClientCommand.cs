/*
 * Declares the routed command named AppendClient, owned by the Window type.
 */
using System.Windows.Input;

namespace Most.Game.Command
{
    public class AppendClientCommand : RoutedCommand
    {
        public AppendClientCommand()
            : base("AppendClient", typeof(System.Windows.Window))
        {
        }
    }
}
