/*
 * Routed command named DownloadUpgrade, owned by Window, carrying no handler of its own.
 */
using System.Windows;
using System.Windows.Input;

namespace Talritra.Application.Command
{
    public class DownloadUpgradeCommand : RoutedCommand
    {
        public DownloadUpgradeCommand() : base("DownloadUpgrade", typeof(Window)) {}
    }
}
