/*
 * Two routed commands, OKCommand and CancelCommand, both owned by Window and without handlers;
 * command bindings supply the actions.
 */
using System.Windows;
using System.Windows.Input;

namespace Talritra.Application.Command
{
    public class OKCommand : RoutedCommand
    {
        public OKCommand() : base("OKCommand", typeof(Window)) { }
    }
    public class CancelCommand : RoutedCommand
    {
        public CancelCommand() : base("CancelCommand", typeof(Window)) { }
    }
}
