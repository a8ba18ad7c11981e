/*
 * Window handler that binds the standard Close command to the current application's RunAndClose.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;

namespace Talritra.Application.Handler
{
    public class ApplicationClosing: WindowHandler
    {
        public ApplicationClosing()
        {
            Bindings = new List<CommandBinding>
            {
                {
                    new CommandBinding(ApplicationCommands.Close,
                                       OnCloseApplication)
                }
            };
        }

        private void OnCloseApplication(object sender, ExecutedRoutedEventArgs e)
        {
            // A parameter that is not a ProcessStartInfo reaches RunAndClose as null.
            _currentApp.RunAndClose(e.Parameter as ProcessStartInfo);
        }
    }
}
