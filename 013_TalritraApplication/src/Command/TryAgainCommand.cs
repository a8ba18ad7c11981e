/*
 * Routed command named TryAgain, owned by Window, carrying no handler itself.
 */
using System.Windows;
using System.Windows.Input;

namespace Talritra.Application.Command
{
    public class TryAgainCommand : RoutedCommand
    {
        public TryAgainCommand() : base("TryAgain", typeof(Window)) {}
    }
}
