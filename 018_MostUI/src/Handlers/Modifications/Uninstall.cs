/*
 * Asks a Yes/No question about uninstalling the modifications of the given client. The message
 * joins a title formatted with client.Title and a question, separated by a blank line, under a
 * caption from resources; client must not be null.
 */
using System.Threading.Tasks;
using System.Windows;
using Talritra;
using Talritra.Application.Handler;
using Most.Engine.Model;

namespace Most.UI.Handlers.Modifications
{
    using Client = Most.Engine.Model.Client;

    public class Uninstall : MessageBoxHandler
    {
        public Task<MessageBoxResult> ShowAsync(Client client)
        {
            var title = Resources.Format("Most.Modifications.Uninstall.Title.Format", client.Title) + "\n\n" + Resources.Message("Most.Modifications.Uninstall.Question");
            var caption = Resources.Message("Talritra.Error.ErrorWhileUpdateModifications.Title");
            return ShowDialogAsync(title, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }
    }
}
