using System;

namespace Most.UI.Handlers.Client
{
    /// <summary>
    /// Обработчики событий и команд
    /// </summary>
    public class ClientPlayHandlers : IDisposable
    {
        #region Data
        /// <summary>
        /// Следит за активным клиентом
        /// </summary>
        public ClientChangedHandler ClientChanged;
        #endregion

        #region Engine IDisposable
        public void Dispose()
        {
            ClientChanged.Dispose();
        }
        #endregion
    }
}
