/*
 * Declares the routed command named InstallClient, owned by the Window type.
 */
using System.Windows.Input;

namespace Most.Game.Command
{
    public class InstallClient : RoutedCommand
    {
        public InstallClient()
            : base("InstallClient", typeof(System.Windows.Window))
        {
        }
    }
}
