using System;

namespace Most.UI.Handlers.Application
{
    /// <summary>
    /// Обработчики событий и команд
    /// </summary>
    public class ApplicationHandlers : IDisposable
    {
        #region Data
        /// <summary>
        /// Управляет обновлением самого приложения
        /// </summary>
        public ApplicationStateProcessor StateProcessor;
        #endregion

        #region Engine IDisposable
        public void Dispose()
        {
            StateProcessor.Dispose();
        }
        #endregion
    }
}
