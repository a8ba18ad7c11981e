/*
 * Routed command named ChangeLanguage, owned by Window, for switching the application language.
 */
using System.Windows;
using System.Windows.Input;

namespace Talritra.Application.Command
{
    public class ChangeLanguageCommand : RoutedCommand
    {
        public ChangeLanguageCommand() : base("ChangeLanguage", typeof(Window)) {}
    }
}
