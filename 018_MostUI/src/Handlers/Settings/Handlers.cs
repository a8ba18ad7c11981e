using System;

namespace Most.UI.Handlers.Settings
{
    /// <summary>
    /// Обработчики событий и команд страницы трассировки
    /// </summary>
    public class Handlers : IDisposable
    {
        #region Data
        /// <summary>
        /// Запускает трассировку и обновляет отчёт
        /// </summary>
        public StateMaker StateMaker;
        #endregion

        #region Engine IDisposable
        public void Dispose()
        {
            StateMaker.Dispose();
        }
        #endregion
    }
}
