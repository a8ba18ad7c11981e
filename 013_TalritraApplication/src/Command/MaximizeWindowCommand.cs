/*
 * Routed command named MaximizeWindow, owned by Window, carrying no handler of its own.
 */
using System.Windows;
using System.Windows.Input;

namespace Talritra.Application.Command
{
    public class MaximizeWindowCommand : RoutedCommand
    {
        public MaximizeWindowCommand() : base("MaximizeWindow", typeof(Window)) { }
    }
}
