using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;

namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Сервис навигации и cookies для календаря
    /// </summary>
    public interface ICalendarNavigationService
    {
        /// <summary>
        /// Инициализация и навигация на календарь
        /// </summary>
        Task InitializeAndNavigateAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Перезагрузка WebView (F5)
        /// </summary>
        Task ReloadAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Применение cookies из сессии
        /// </summary>
        Task ApplySessionCookiesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Навигация на URL
        /// </summary>
        Task NavigateToUrlAsync(string url, CancellationToken cancellationToken = default);

        /// <summary>
        /// Очистка всех cookies
        /// </summary>
        Task ClearAllCookiesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Событие - навигация завершена (async, с await)
        /// </summary>
        event Func<CoreWebView2NavigationCompletedEventArgs, Task> NavigationCompleted;
    }
}
