/*
 * Routed command named CloseWindow, owned by Window, carrying no handler of its own.
 */
using System.Windows;
using System.Windows.Input;

namespace Talritra.Application.Command
{
    public class CloseWindowCommand : RoutedCommand
    {
        public CloseWindowCommand() : base("CloseWindow", typeof(Window)) {}
    }
}
