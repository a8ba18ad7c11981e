/*
 * Window handler that switches the application language when the ChangeLanguage command runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Talritra.Application.Handler
{
    public class LanguageChanged: WindowHandler
    {
        public LanguageChanged()
        {
            Bindings = new List<CommandBinding>
            {
                {
                    new CommandBinding(Commands.ChangeLanguageCommand,
                                       OnChangeLanguageApplication
                                       )
                }
            };
        }

        private void OnChangeLanguageApplication(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be a ViewModel.Languages; any other does nothing.
            var languages = e.Parameter as ViewModel.Languages;
            // Takes the first entry that is not active. With two languages this toggles to the
            // other one; when none is inactive it stops here.
            ViewModel.Language selected = languages?.FirstOrDefault(lang => !lang.IsActive);
            if (selected == null)
                return;

            // The name is stored before the collection is notified, so listeners see the new
            // language.
            Language.Name = selected.Name;
            languages?.OnSelectedChanged();
        }
    }
}
