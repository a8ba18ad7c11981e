using System;
using System.Threading.Tasks;
using System.Windows;
using Talritra;
using Talritra.Application.Interfaces;

namespace Most.UI.Handlers.Clients
{
    /// <summary>
    /// Проверяет, запущен ли клиент, и предлагает закрыть его
    /// </summary>
    public class KillClient
    {
        private IDialogService DialogService => ServiceLocator.GetService<IDialogService>();

        /// <summary>
        /// Yes when the client is not running. Otherwise the user is asked whether to close it:
        /// on Yes, kill gets the running process; the answer is returned either way.
        /// </summary>
        public async Task<MessageBoxResult> CheckClientAndShowDialogIfNeededAsync(Engine.Model.Client client, MessageBoxButton buttons, Action<System.Diagnostics.Process> kill)
        {
            if (client == null || client.IsEmpty)
            {
                return MessageBoxResult.Yes;
            }

            var process = await Task.Run(() => Talritra.Process.IsRunning(client.Executables, out var found) ? found : null);
            if (process == null)
            {
                return MessageBoxResult.Yes;
            }

            var result = await DialogService.ShowAsync(
                Resources.Format("Most.Client.IsRunning.Format", client.Title),
                Resources.Message("Most.Client.IsRunning.Title.Message"),
                buttons,
                MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes || result == MessageBoxResult.OK)
            {
                kill(process);
            }

            return result;
        }
    }
}
