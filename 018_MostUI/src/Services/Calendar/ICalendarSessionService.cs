using System.Threading;
using System.Threading.Tasks;
using Most.Common.Services;

namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Сервис сессий для календаря - единственная точка получения сессии
    /// </summary>
    public interface ICalendarSessionService
    {
        /// <summary>
        /// Получение действительной сессии
        /// </summary>
        Task<UserSession> GetValidSessionAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Флаг восстановления сессии (идёт async операция)
        /// </summary>
        bool IsSessionRestoring { get; }

        /// <summary>
        /// Ожидание завершения восстановления сессии (с таймаутом)
        /// </summary>
        Task WaitForSessionRestoreAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Синхронизация сессии с cookies
        /// </summary>
        Task<UserSession> SyncSessionWithCookieAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Сохранение текущих cookies из WebView в сессию
        /// </summary>
        Task CaptureCookiesToSessionAsync(CancellationToken cancellationToken = default);
    }
}
