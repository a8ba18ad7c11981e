/*
 * Opens the daily check-in page in an embedded WebView2 with the user's signed-in session. Before
 * loading, it restores the session if none is valid and none is being restored, waiting up to 500
 * ms for the coordinator. It then writes the session values into the WebView2 cookie store for two
 * domains and navigates. It polls the current address until the page is reached or 5 seconds pass.
 * The browser's NavigationCompleted events are passed on to the NavigationCompleted subscribers,
 * and the other public methods reload, navigate, reapply cookies or clear all cookies, each on the
 * UI thread.
 */
using Talritra;
using Microsoft.Web.WebView2.Core;
using Most.Common;
using Most.Common.Services;
using Most.Common.Services.AuthenticationService;
using Most.Common.Services.Initialization;
using Most.Common.Utilities;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Сервис навигации календаря (Strategy Pattern).
    /// Responsibility: WebView2 инициализация, навигация, обработка событий.
    /// </summary>
    public class CalendarNavigationService : ICalendarNavigationService
    {
        private readonly IAuthenticationService _authService;
        private readonly ICalendarPageService _pageService;
        private readonly IWebViewProvider _webViewProvider;
        private readonly ICalendarSessionService _sessionService;
        private readonly IInitializationCoordinator _initCoordinator;

        private const string tankiDomain = "game.example";
        private const string talritraDomain = "portal.example";
        private const string TargetUrl = "https://game.example/ru/daily-check-in/";

        /// <summary>
        /// Raised from OnWebViewNavigationCompleted for every WebView2 navigation once
        /// InitializeAndNavigateAsync has subscribed to the view. With several subscribers, only
        /// the task returned by the last one is awaited.
        /// </summary>
        public event Func<CoreWebView2NavigationCompletedEventArgs, Task>? NavigationCompleted;

        public CalendarNavigationService(
            IWebViewProvider webViewProvider,
            ICalendarSessionService sessionService,
            ICalendarPageService pageService,
            IInitializationCoordinator initCoordinator,
            IAuthenticationService authService)
        {
            _pageService = pageService;
            _authService = authService;
            _sessionService = sessionService;
            _initCoordinator = initCoordinator;
            _webViewProvider = webViewProvider;
        }

        /// <summary>
        /// Инициализация WebView2 и навигация к странице дейликов.
        /// </summary>
        public async Task InitializeAndNavigateAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Получение WebView2
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                if (webView == null)
                {
                    return;
                }

                // Подписка на события (после получения webView в UI-потоке)
                webView.NavigationCompleted -= OnWebViewNavigationCompleted;
                webView.NavigationCompleted += OnWebViewNavigationCompleted;

                // Восстановление сессии если её нет
                if (_authService?.UserSession?.IsValid != true && !_authService.IsSessionRestoringNow)
                {
                    DebugLogger.Log("InitializeAndNavigateAsync: Сессия невалидна, попытка восстановления");
                    await _authService.RestoreUserSessionAsync();
                }

                // Ожидание восстановления сессии через координатор (если активно)
                if (_authService?.UserSession?.IsValid != true)
                {
                    // The 500 ms source is linked to the caller's token, so the wait ends on
                    // whichever fires first.
                    using (var cts = new CancellationTokenSource(500))
                    using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, cancellationToken))
                    {
                        try
                        {
                            if (_initCoordinator != null)
                            {
                                await _initCoordinator.WaitForSessionRestoreAsync(linkedCts.Token);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Only the caller's cancellation is rethrown; when only the 500 ms
                            // limit expires, the exception is swallowed and the method goes on
                            // with whatever session exists.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                throw;
                            }
                            // Продолжаем с текущей сессией при таймауте
                        }
                    }
                }

                // Применение Cookie из сессии ДО навигации
                // Это важно, чтобы авторизация учитывала наличие сессии
                await ApplySessionCookiesAsync(cancellationToken);

                // Понавигация к странице в UI потоке
                if (!cancellationToken.IsCancellationRequested)
                {
                    await ExecuteInUiHelper.ExecuteInUiThreadAsync(() =>
                    {
                        webView.Navigate(TargetUrl);
                        return Task.CompletedTask;
                    });
                }

                // Ждём завершения навигации через периодическую проверку
                const int maxWaitMs = 5000;
                var startTime = DateTime.UtcNow;
                var navigationCompleted = false;

                // Checks every 200 ms for up to 5000 ms, so about 25 times. If cancelled,
                // Task.Delay throws OperationCanceledException, which the outer handler logs and
                // rethrows.
                while ((DateTime.UtcNow - startTime).TotalMilliseconds < maxWaitMs && !cancellationToken.IsCancellationRequested)
                {
                    await Task.Delay(200, cancellationToken);

                    // Source belongs to the UI object, so it is read through the dispatcher rather
                    // than from this thread.
                    var currentUrl = await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        webView.Source?.ToString() ?? string.Empty);
                    // An address still under "/auth/oid/" counts as unfinished even if it contains
                    // "/daily-check-in/", so a redirect through that path is not taken as arrival.
                    if (currentUrl.Contains("/daily-check-in/") && !currentUrl.Contains("/auth/oid/"))
                    {
                        navigationCompleted = true;
                        DebugLogger.Log($"InitializeAndNavigateAsync: Навигация завершена, текущий URL: {currentUrl}");
                        break;
                    }
                }

                // A timeout is only logged: the method returns normally, and the cookie dump below
                // still runs.
                if (!navigationCompleted && !cancellationToken.IsCancellationRequested)
                {
                    DebugLogger.Log($"InitializeAndNavigateAsync: Таймаут ожидания навигации");
                }

                // Отладка: проверка Cookie после навигации
                await DebugLogger.LogAllCookiesAsync("AfterNavigation", webView.CookieManager, "https://game.example");
                await DebugLogger.LogAllCookiesAsync("AfterNavigation", webView.CookieManager, "https://portal.example");
            }
            catch (OperationCanceledException)
            {
                Logger.Log($"CalendarNavigationService: Операция отменена");
                throw;
            }
            catch (Exception ex)
            {
                Logger.Log($"CalendarNavigationService: Ошибка инициализации: {ex.Message}", ex);
                throw;
            }
        }

        /// <summary>
        /// An async void event handler: the catch below keeps subscriber exceptions from escaping
        /// to the dispatcher, and they are only logged.
        /// </summary>
        private async void OnWebViewNavigationCompleted(
            object? sender,
            CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                DebugLogger.Log($"CalendarNavigationService.OnWebViewNavigationCompleted: IsSuccess={e.IsSuccess}, WebErrorStatus={e.WebErrorStatus}");

                // Делегирование событию, обработанному через стратегию
                if (NavigationCompleted != null)
                {
                    await NavigationCompleted.Invoke(e);
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"CalendarNavigationService: Ошибка в обработчике NavigationCompleted: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Перезагрузка страницы.
        /// </summary>
        public async Task ReloadAsync(CancellationToken cancellationToken = default)
        {
            // Returns quietly on a cancelled token instead of throwing.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            await ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                webView?.Reload();
            });
        }

        /// <summary>
        /// Применение Cookie из сессии через CoreWebView2.CookieManager.
        /// </summary>
        public async Task ApplySessionCookiesAsync(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Without a valid session nothing is cleared or written, so existing cookies stay as
            // they are.
            var session = _authService?.UserSession;
            if (session == null || !session.IsValid)
            {
                DebugLogger.Log($"ApplySessionCookiesAsync: Нет валидной сессии, пропуск");
                return;
            }

            // Все операции с WebView2 должны выполняться в UI-потоке
            await ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                if (webView == null)
                {
                    return;
                }

                var cookieManager = webView.CookieManager;

                // Очистка старых cookies sessionid через JavaScript
                await webView.ExecuteScriptAsync("document.cookie = 'sessionid=; expires=Thu, 01 Jan 1970 00:00:00 UTC; path=/; domain=.game.example;'");
                await webView.ExecuteScriptAsync("document.cookie = 'sessionid=; expires=Thu, 01 Jan 1970 00:00:00 UTC; path=/; domain=game.example;'");

                // Связанный кортеж для auth cookies с принудительным HttpOnly=true для критических
                var authCookies = new[]
                {
                    ("access_token", session.AccessToken, talritraDomain, session.ExpiresAt, true),        // HttpOnly = true
                    ("tspaid", session.Tspaid, talritraDomain, DateTime.Now.AddYears(1), false),          // HttpOnly = false
                    ("sessionid", session.SessionId, tankiDomain, DateTime.Now.AddYears(1), true),     // HttpOnly = true
                    ("GAI", session.GaiTokenRaw, tankiDomain, DateTime.Now.AddYears(1), false)          // HttpOnly = false
                };

                // Локальная функция для создания Cookie
                CoreWebView2Cookie CreateCookieLocal(string name, string value, string domain, DateTime? expires = null)
                {
                    var cookie = cookieManager.CreateCookie(name, value, domain, "/");
                    cookie.IsSecure = true;

                    // Установка HttpOnly: критические cookies - true, остальные - false
                    cookie.IsHttpOnly = name == "sessionid" || name == "access_token";

                    // Установка срока действия
                    if (expires.HasValue && expires.Value > DateTime.Now)
                    {
                        cookie.Expires = expires.Value;
                    }
                    else if (name == "access_token" && session.ExpiresAt > DateTime.Now)
                    {
                        cookie.Expires = session.ExpiresAt;
                    }
                    else
                    {
                        // Дефолтный срок действия - 1 год
                        cookie.Expires = DateTime.Now.AddYears(1);
                    }

                    return cookie;
                }

                // Добавление auth cookies в CoreWebView2.CookieManager
                foreach (var (name, value, domain, expires, httpOnly) in authCookies)
                {
                    // Null or empty values are skipped, so a missing token adds no cookie at all
                    // rather than an empty one.
                    if (!string.IsNullOrEmpty(value))
                    {
                        var cookie = CreateCookieLocal(name, value, domain, expires);
                        cookie.IsHttpOnly = httpOnly;
                        cookieManager.AddOrUpdateCookie(cookie);
                        DebugLogger.Log($"ApplySessionCookiesAsync: Установлен {name} для {domain}");

                        // Дополнительно создаём cookies через JavaScript для обеспечения передачи
                        var expiresDate = expires.ToString("R");
                        // JsonConvert.ToString turns the whole cookie string into a quoted,
                        // escaped JavaScript string literal, so characters in the value cannot
                        // break the script.
                        var jsScript = $"document.cookie = {JsonConvert.ToString($"{name}={value}; domain={domain}; path=/; expires={expiresDate}; Secure; SameSite=None;")};";
                        await webView.ExecuteScriptAsync(jsScript);
                    }
                }

                // Добавление дополнительных Talritra cookies
                if (session.TalritraCookies != null)
                {
                    foreach (var cookie in session.TalritraCookies)
                    {
                        // Extra cookies get the default expiry path of CreateCookieLocal: one
                        // year, since no expiry is passed.
                        if (cookie.Key != "access_token" && cookie.Key != "tspaid")
                        {
                            var talritraCookie = CreateCookieLocal(cookie.Key, cookie.Value, talritraDomain);
                            cookieManager.AddOrUpdateCookie(talritraCookie);
                        }
                    }
                }

                // Добавление дополнительных cookies игрового сайта
                if (session.TankiCookies != null)
                {
                    foreach (var cookie in session.TankiCookies)
                    {
                        if (cookie.Key != "sessionid" && cookie.Key != "GAI")
                        {
                            var tankiCookie = CreateCookieLocal(cookie.Key, cookie.Value, tankiDomain);
                            cookieManager.AddOrUpdateCookie(tankiCookie);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Восстановление сессии и перезагрузка страницы.
        /// </summary>
        public async Task RefreshWithRestoreAsync(CancellationToken cancellationToken = default)
        {
            // Only fetches the view and reloads it; no session restore or cookie step runs in this
            // method.
            await ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                if (webView == null)
                {
                    return;
                }

                webView.Reload();
            });
        }

        /// <summary>
        /// Переход по URL ссылке.
        /// </summary>
        public async Task NavigateToUrlAsync(string url, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            await ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                if (webView == null)
                {
                    return;
                }

                webView.Navigate(url);
            });
        }

        /// <summary>
        /// Очистка всех cookies из WebView.
        /// </summary>
        public async Task ClearAllCookiesAsync(CancellationToken cancellationToken = default)
        {
            await ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                // Removes every cookie in the WebView2 profile, for all domains, not only those
                // set by this service.
                webView?.CookieManager?.DeleteAllCookies();
            });
        }
    }
}
