using System;

namespace Most.Common.Services.AutoupdateServise
{
    /// <summary>
    /// Extends IDisposable, so the owner must dispose it when finished, not just call Stop.
    /// </summary>
    public interface IApplicationAutoUpdateService : IDisposable
    {
        /// <summary>
        /// Запустить постоянную проверку обновлений с заданным интервалом
        /// </summary>
        /// <param name="checkInterval">Интервал между проверками</param>
        void StartPeriodicCheck(TimeSpan checkInterval);

        /// <summary>
        /// Остановить проверку обновлений
        /// </summary>
        void Stop();
    }
}
