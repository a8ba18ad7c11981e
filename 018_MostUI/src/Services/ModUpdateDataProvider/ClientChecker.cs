using System;
using System.Threading;
using System.Threading.Tasks;

namespace Most.UI.Services.ModUpdateDataProvider
{
    /// <summary>
    /// Looks for a running process of the active client's executables. Without an active client,
    /// or when the process list cannot be read, the client counts as not running.
    /// </summary>
    public class ClientChecker : IClientChecker
    {
        public Task<bool> IsClientRunningAsync(CancellationToken cancellationToken)
        {
            var client = Context.MainView?.Clients?.Model?.Active;
            if (client == null || client.IsEmpty)
            {
                return Task.FromResult(false);
            }

            return Task.Run(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    return Talritra.Process.IsRunning(client.Executables, out _);
                }
                catch (Exception ex)
                {
                    Talritra.Logger.Log("Не удалось проверить, запущен ли клиент", ex);
                    return false;
                }
            }, cancellationToken);
        }
    }
}
