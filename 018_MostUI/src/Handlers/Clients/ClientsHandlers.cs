using System;
using Most.Engine.Handler.Model;

namespace Most.UI.Handlers.Clients
{
    /// <summary>
    /// Обработчики событий и команд
    /// </summary>
    public class ClientsHandlers : IDisposable
    {
        #region Data
        public ActivateClient ActivateClient;

        public AppendClient AppendClient;

        public ExcludeClient ExcludeClient;

        /// <summary>
        /// Запускает клиент игры
        /// </summary>
        public RunClient RunClient;

        /// <summary>
        /// Назначает клиентам конфигурации
        /// </summary>
        public ConfigurationSelector ConfigurationSelector;

        /// <summary>
        /// Первый запуск
        /// </summary>
        public FirstStart FirstStart;
        #endregion

        #region Engine IDisposable
        /// <summary>
        /// Every field must be assigned before disposal.
        /// </summary>
        public void Dispose()
        {
            ActivateClient.Dispose();
            AppendClient.Dispose();
            ExcludeClient.Dispose();
            RunClient.Dispose();
            ConfigurationSelector.Dispose();
            FirstStart.Dispose();
        }
        #endregion
    }
}
