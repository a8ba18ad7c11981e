/*
 * Obtains a user session for the calendar page from the authentication service, starting a restore
 * when the session is invalid and waiting up to 500 ms while one is already running.
 * SyncSessionWithCookieAsync polls the WebView cookie store every 500 ms, up to 30 times, for a
 * usable sessionid cookie and then reconciles it with the session. When restoring does not help,
 * it writes the cookies into the session and persists it through an ISessionStorage taken from the
 * service locator. CaptureCookiesToSessionAsync replaces the session's cookie dictionaries with
 * the cookies of both sites and saves the session. All methods work on the single UserSession held
 * by the auth service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Talritra;
using Microsoft.Web.WebView2.Core;
using Most.Common;
using Most.Common.Services;
using Most.Common.Services.AuthenticationService;
using CommonUserSession = Most.Common.Services.UserSession;

namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Сервис для работы с сессией календаря.
    /// Отвечает за синхронизацию сессии между WebView и сервером.
    /// </summary>
    public class CalendarSessionService : ICalendarSessionService
    {
        private readonly IAuthenticationService _authService;
        private readonly IWebViewProvider _webViewProvider;
        private bool _disposed;

        /// <summary>
        /// False when no auth service was supplied.
        /// </summary>
        public bool IsSessionRestoring => _authService?.IsSessionRestoringNow ?? false;

        public CalendarSessionService(IAuthenticationService authService, IWebViewProvider webViewProvider)
        {
            _authService = authService;
            _webViewProvider = webViewProvider;
        }

        /// <summary>
        /// Получает валидную сессию пользователя.
        /// </summary>
        public async Task<CommonUserSession?> GetValidSessionAsync(CancellationToken cancellationToken = default)
        {
            // A session that is already valid is returned without touching the WebView or starting
            // a restore.
            if (_authService?.UserSession?.IsValid == true)
            {
                return _authService.UserSession;
            }

            // Если восстановление сессии еще не идет, запускаем его
            if (_authService != null && !_authService.IsSessionRestoringNow)
            {
                // Returns here only when the restore succeeds and also leaves a valid session;
                // otherwise the method falls through to the wait below.
                var restored = await _authService.RestoreUserSessionAsync();
                if (restored && _authService.UserSession?.IsValid == true)
                {
                    return _authService.UserSession;
                }
            }

            // Ждем завершения активного восстановления, но не более 500ms
            var maxWaitMs = 500;
            // The loop polls every 50 ms while another restore runs, so 500 ms allows at most 10
            // delays; a cancelled token makes Task.Delay throw, and the exception propagates out
            // of this method.
            var elapsedMs = 0;
            while (elapsedMs < maxWaitMs && _authService?.IsSessionRestoringNow == true)
            {
                await Task.Delay(50, cancellationToken);
                elapsedMs += 50;
            }

            // Null when the session is still missing or invalid after the wait.
            return _authService?.UserSession?.IsValid == true ? _authService.UserSession : null;
        }

        /// <summary>
        /// Ожидает восстановления сессии, если сессия активно восстанавливается.
        /// Блокирует выполнение до завершения восстановления (макс. 500ms).
        /// </summary>
        public async Task WaitForSessionRestoreAsync(CancellationToken cancellationToken = default)
        {
            // Returns as soon as no restore is running, or after at most 10 polls of 50 ms; it
            // never starts a restore itself, and a cancelled token ends it with an exception.
            var maxWaitMs = 500;
            var elapsedMs = 0;

            while (elapsedMs < maxWaitMs && _authService?.IsSessionRestoringNow == true)
            {
                await Task.Delay(50, cancellationToken);
                elapsedMs += 50;
            }
        }

        /// <summary>
        /// Синхронизирует сессию с cookie из WebView.
        /// Ждет появления валидной cookie sessionid с длиной ровно 32 символа.
        /// </summary>
        public async Task<CommonUserSession?> SyncSessionWithCookieAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // 30 attempts with 500 ms pauses give the 15 seconds noted, plus the time the
                // WebView and cookie calls take.
                var maxAttempts = 30; // 15 секунд
                var delayMs = 500;
                var attempt = 0;

                while (attempt < maxAttempts)
                {
                    // Cancellation seen here returns the current session instead of throwing; a
                    // cancellation during a delay throws instead and reaches the catch below,
                    // which returns the same value.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return _authService?.UserSession;
                    }

                    var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);

                    // A WebView without a cookie manager uses up an attempt, as a missing cookie
                    // does.
                    if (webView?.CookieManager == null)
                    {
                        await Task.Delay(delayMs, cancellationToken);
                        attempt++;
                        continue;
                    }

                    var cookies = await webView.CookieManager.GetCookiesAsync("https://tanki.su");
                    string? validSessionId = null;

                    // Ищем валидную cookie sessionid
                    foreach (var cookie in cookies)
                    {
                        // The first sessionid cookie whose value is exactly 32 characters and
                        // whose expiry is later than the local current time is taken; shorter,
                        // longer or expired ones are skipped.
                        if (cookie.Name == "sessionid")
                        {
                            // Проверяем валидность cookie
                            if (cookie.Value != null &&
                                cookie.Value.Length == 32 &&
                                cookie.Expires > DateTime.Now)
                            {
                                validSessionId = cookie.Value;
                                DebugLogger.Log($"CalendarSessionService: Найдена валидная cookie sessionid, expires={cookie.Expires}");
                                break;
                            }
                        }
                    }

                    // Если нашли валидную sessionid, обновляем сессию
                    if (!string.IsNullOrEmpty(validSessionId))
                    {
                        var userSession = _authService?.UserSession;
                        // An invalid session is first restored through the auth service; if that
                        // fails, a session is assembled below from the WebView cookies.
                        if (userSession?.IsValid != true)
                        {
                            var restored = await _authService?.RestoreUserSessionAsync();
                            if (restored == true && _authService?.UserSession?.IsValid == true)
                            {
                                userSession = _authService.UserSession;
                            }
                            else
                            {
                                // With no session at all a new one is created. The cookie's value
                                // is written under sessionid, every cookie of the site is then
                                // copied in by name, and the result is saved when an
                                // ISessionStorage is registered. The assembled session is held
                                // only in this local variable and in storage.
                                if (userSession == null)
                                {
                                    userSession = new CommonUserSession();
                                }
                                if (userSession.TankiCookies == null)
                                {
                                    userSession.TankiCookies = new System.Collections.Generic.Dictionary<string, string>();
                                }
                                userSession.TankiCookies["sessionid"] = validSessionId;

                                if (userSession.TankiCookies == null)
                                {
                                    userSession.TankiCookies = new System.Collections.Generic.Dictionary<string, string>();
                                }
                                foreach (var cookie in cookies)
                                {
                                    userSession.TankiCookies[cookie.Name] = cookie.Value;
                                }

                                var sessionStorage = ServiceLocator.GetService<ISessionStorage>();
                                if (sessionStorage != null)
                                {
                                    await sessionStorage.SaveSessionAsync(userSession);
                                }
                            }
                        }

                        // Проверяем, совпадает ли sessionid
                        if (userSession != null && userSession.SessionId == validSessionId)
                        {
                            // A session whose SessionId already equals the cookie value is
                            // returned as it is.
                            DebugLogger.Log("CalendarSessionService: SessionId совпадает, сессия валидна");
                            return userSession;
                        }

                        // Если sessionid не совпадает, обновляем
                        if (userSession != null && userSession.SessionId != validSessionId)
                        {
                            // On a mismatch one more restore is tried, and its session is returned
                            // if its SessionId equals the cookie. Otherwise only the sessionid
                            // entry of the local session is overwritten, and that session is
                            // returned without being saved.
                            var restored = await _authService?.RestoreUserSessionAsync();
                            if (restored == true && _authService?.UserSession?.SessionId == validSessionId)
                            {
                                return _authService.UserSession;
                            }
                            else
                            {
                                if (userSession.TankiCookies == null)
                                {
                                    userSession.TankiCookies = new System.Collections.Generic.Dictionary<string, string>();
                                }
                                userSession.TankiCookies["sessionid"] = validSessionId;
                                DebugLogger.Log("CalendarSessionService: SessionId обновлен");
                                return userSession;
                            }
                        }
                    }

                    // Logs on attempts 0, 5, 10, 15, 20 and 25, shown as 1/30, 6/30 and so on.
                    if (attempt % 5 == 0)
                    {
                        DebugLogger.Log($"CalendarSessionService: Попытка {attempt + 1}/{maxAttempts}, sessionid не найдена");
                    }
                    await Task.Delay(delayMs, cancellationToken);
                    attempt++;
                }

                // After all attempts the current session is returned as it is, which may be null
                // or invalid.
                DebugLogger.Log("CalendarSessionService: Таймаут ожидания валидной cookie sessionid");
                return _authService?.UserSession;
            }
            catch (Exception ex)
            {
                // Any failure, including cancellation during a delay, is logged and answered with
                // the current session, so callers get no exception from this method.
                Logger.Log($"CalendarSessionService: Ошибка синхронизации: {ex.Message}");
                return _authService?.UserSession;
            }
        }

        /// <summary>
        /// Захватывает cookies из WebView и сохраняет в UserSession.
        /// Используется после успешного получения сессии.
        /// </summary>
        public async Task CaptureCookiesToSessionAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);

                // Without a cookie manager or a session, nothing is captured or saved.
                if (webView?.CookieManager == null)
                {
                    return;
                }

                var session = _authService?.UserSession;
                if (session == null)
                {
                    return;
                }

                // Both dictionaries are emptied first so that cookies no longer present in the
                // WebView do not remain. The loops below index them directly, so each must already
                // exist; otherwise the exception is logged by the catch and nothing is saved.
                session.TalritraCookies?.Clear();
                session.TankiCookies?.Clear();

                // Получаем cookies с Tanki
                var tankiCookies = await webView.CookieManager.GetCookiesAsync("https://tanki.su");
                // Cookies sharing a name overwrite each other, so the last one returned wins.
                foreach (var cookie in tankiCookies)
                {
                    session.TankiCookies[cookie.Name] = cookie.Value;
                }

                // Получаем cookies с Talritra
                var talritraCookies = await webView.CookieManager.GetCookiesAsync("https://talritra.ru");
                foreach (var cookie in talritraCookies)
                {
                    session.TalritraCookies[cookie.Name] = cookie.Value;
                }

                // Сохраняем сессию
                var sessionStorage = ServiceLocator.GetService<ISessionStorage>();
                // Saving is skipped when no ISessionStorage is registered, and the cookies then
                // stay only in the in-memory session.
                if (sessionStorage != null)
                {
                    await sessionStorage.SaveSessionAsync(session);
                }

                DebugLogger.Log($"CaptureCookiesToSessionAsync: Сохранено TalritraCookies={session.TalritraCookies.Count}, TankiCookies={session.TankiCookies.Count}");
            }
            catch (Exception ex)
            {
                Logger.Log($"CaptureCookiesToSessionAsync: Ошибка - {ex.Message}");
            }
        }

        /// <summary>
        /// Only the flag is set; the injected services are not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
        }
    }
}
