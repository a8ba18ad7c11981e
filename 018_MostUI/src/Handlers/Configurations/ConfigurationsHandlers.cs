using System;

namespace Most.UI.Handlers.Configurations
{
    /// <summary>
    /// Обработчики событий и команд
    /// </summary>
    public class ConfigurationsHandlers : IDisposable
    {
        #region Data
        /// <summary>
        /// Загружает и обновляет конфигурации
        /// </summary>
        public ConfigurationsStateProcessor StateProcessor;
        #endregion

        #region Engine IDisposable
        public void Dispose()
        {
            StateProcessor.Dispose();
        }
        #endregion
    }
}
