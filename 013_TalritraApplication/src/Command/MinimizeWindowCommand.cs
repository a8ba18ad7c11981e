/*
 * Routed command named MinimizeWindow, owned by Window, carrying no handler of its own.
 */
using System.Windows;
using System.Windows.Input;

namespace Talritra.Application.Command
{
    public class MinimizeWindowCommand : RoutedCommand
    {
        public MinimizeWindowCommand() : base("MinimizeWindow", typeof(Window)) { }
    }
}
