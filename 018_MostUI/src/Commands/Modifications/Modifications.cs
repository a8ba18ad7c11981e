/*
 * Declares six routed commands for the modifications view. Each is named with a "Modifications."
 * prefix, is owned by Window and has no logic of its own, so any command binding that handles it
 * supplies its action.
 */
using System.Windows;
using System.Windows.Input;

namespace Most.UI.Commands.Modifications
{
    public class Install : RoutedCommand
    {
        public Install() : base("Modifications.Install", typeof(Window)) { }
    }

    public class Uninstall : RoutedCommand
    {
        public Uninstall() : base("Modifications.Uninstall", typeof(Window)) { }
    }

    public class Select : RoutedCommand
    {
        public Select() : base("Modifications.Select", typeof(Window)) { }
    }

    public class Deselect : RoutedCommand
    {
        public Deselect() : base("Modifications.Deselect", typeof(Window)) { }
    }

    public class CopyToClipboard : RoutedCommand
    {
        public CopyToClipboard() : base("Modifications.CopyToClipboard", typeof(Window)) { }
    }

    public class Continue : RoutedCommand
    {
        public Continue() : base("Modifications.Continue", typeof(Window)) { }
    }
}
