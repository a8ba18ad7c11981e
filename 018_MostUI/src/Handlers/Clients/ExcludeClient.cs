using System.Windows;
using Talritra;

namespace Most.UI.Handlers.Clients
{
    /// <summary>
    /// Убирает клиент из списка после подтверждения пользователя
    /// </summary>
    public class ExcludeClient : Engine.Handler.Model.ExcludeClient
    {
        /// <summary>
        /// Asks first; only Yes removes the client and clears its mod folders.
        /// </summary>
        protected override bool Exclude(Engine.Model.Client client)
        {
            if (client == null)
            {
                return false;
            }

            var result = ShowDialog(
                Resources.Format("Most.Client.Exclude.Format", client.Title),
                Resources.Message("Most.Client.Exclude.Title.Message"),
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result != MessageBoxResult.Yes)
            {
                return false;
            }

            Remove(client);
            return true;
        }
    }
}
