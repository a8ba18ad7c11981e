using System;
using Talritra;

namespace Most.UI.Handlers.Clients
{
    /// <summary>
    /// Запускает клиент игры
    /// </summary>
    public class RunClient : Engine.Handler.Model.RunClient
    {
        /// <summary>
        /// The running client is closed and started again with the new arguments.
        /// </summary>
        protected override void RestartClient(System.Diagnostics.Process process, Engine.Model.Client client, string arguments)
        {
            try
            {
                Logger.Log($"Restart '{process.ProcessName}' with '{arguments}'");
                Talritra.Process.Kill(process);
                process.WaitForExit();
            }
            catch (Exception exception)
            {
                Logger.Log(new ApplicationException("RestartClient failed", exception));
                return;
            }

            StartClient(client, arguments);
        }
    }
}
