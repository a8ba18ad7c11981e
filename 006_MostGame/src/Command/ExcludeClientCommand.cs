/*
 * Declares the routed command named ExcludeClient, owned by the Window type, with a private
 * parameterless-body Execute.
 */
using System.Windows.Input;

namespace Most.Game.Command
{
    public class ExcludeClientCommand : RoutedCommand
    {
        public ExcludeClientCommand()
            : base("ExcludeClient", typeof(System.Windows.Window))
        {
        }

        private void Execute(object parameter)
        {
        }
    }
}
