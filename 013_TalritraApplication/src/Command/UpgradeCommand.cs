/*
 * Routed command named Upgrade, owned by Window, carrying no handler itself.
 */
using System.Windows;
using System.Windows.Input;

namespace Talritra.Application.Command
{
    public class UpgradeCommand : RoutedCommand
    {
        public UpgradeCommand() : base("Upgrade", typeof(Window)) {}
    }
}
