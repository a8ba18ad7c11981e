/*
 * Performs the page-level operations on the calendar web view: reading the URL and the session
 * cookie, querying page state, clicking login, hiding elements, rebuilding the calendar grid,
 * zooming and hiding sign-in page elements. Every method except GetCurrentUrlAsync and
 * ApplyAllTransformationsAsync runs its work inside ExecuteInUiThreadAsync. Each fetches the web
 * view from the provider first and returns a neutral value when it is null. Scripts come from the
 * script loader and run through ExecuteScriptAsync; their results are compared after trimming
 * surrounding double quotes, so a string result reads as its bare text. Several methods poll the
 * DOM with a CSS selector at 100 ms intervals before acting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Most.Common.Services;
using Most.Common.Utilities;
using Most.UI.Services.Scripts;
using Newtonsoft.Json;

namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Сервис работы со страницей календаря.
    /// Управляет JS‑взаимодействием: проверка состояния, клик по кнопке входа,
    /// скрытие лишних элементов, перестройка сетки календаря, применение зума и т.д.
    /// </summary>
    public class CalendarPageService : ICalendarPageService
    {
        /// <summary>
        /// Reorganization checks for its container at most 5 times at 100 ms, about half a second,
        /// before giving up quietly.
        /// </summary>
        private const int ContainerCheckMaxAttempts = 5;
        private const int ContainerCheckDelayMs = 100;
        /// <summary>
        /// Tolerance for treating a zoom level as 1.0 in ApplyZoomAsync.
        /// </summary>
        private const float FloatEpsilon = 0.001f;
        private const string TargetBaseUrl = "https://tanki.su";

        private readonly IWebViewProvider _webViewProvider;
        private readonly IScriptLoader _scriptLoader;

        public CalendarPageService(IWebViewProvider webViewProvider, IScriptLoader scriptLoader)
        {
            _webViewProvider = webViewProvider ?? throw new ArgumentNullException(nameof(webViewProvider));
            _scriptLoader = scriptLoader ?? throw new ArgumentNullException(nameof(scriptLoader));
        }

        /// <summary>
        /// Проверяет состояние страницы через JS (checkState.js).
        /// Возвращает "AUTHENTICATED", "LOGIN_FOUND", "LOADING"
        /// </summary>
        public async Task<string> CheckPageStateAsync(CancellationToken cancellationToken = default)
        {
            // Returns LOADING when no web view exists, which the orchestrator treats as "wait and
            // retry". A null script result stays null and matches no known state.
            return await Common.Utilities.ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                if (webView == null) return "LOADING";

                var script = await _scriptLoader.LoadScriptAsync(Properties.Resources.js_CheckState, "checkState.js", cancellationToken);
                var result = await webView.ExecuteScriptAsync(script);
                return result?.Trim('"');
            });
        }

        /// <summary>
        /// Нажимает кнопку "Войти" на странице (clickLogin.js).
        /// </summary>
        public async Task<bool> ClickLoginButtonAsync(CancellationToken cancellationToken = default)
        {
            return await Common.Utilities.ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                if (webView == null) return false;

                var script = await _scriptLoader.LoadScriptAsync(Properties.Resources.js_ClickLogin, "clickLogin.js", cancellationToken);
                var result = await webView.ExecuteScriptAsync(script);
                // True only when the script yields true, whether as a JSON boolean or as the
                // quoted string; any other result, null included, gives false.
                return result?.Trim('"') == "true";
            });
        }

        /// <summary>
        /// Скрывает ненужные элементы на странице календаря через JS (hideElements.js).
        /// </summary>
        public async Task HideExtraElementsAsync(CancellationToken cancellationToken = default)
        {
            await Common.Utilities.ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                if (webView == null) return;

                // Ждём появления контейнера календаря (до 5 секунд)
                int maxAttempts = 50;
                int attempt = 0;
                bool containerReady = false;

                while (attempt < maxAttempts && !cancellationToken.IsCancellationRequested)
                {
                    var check = await webView.ExecuteScriptAsync("document.querySelector('.style_base__uDjdD') !== null || document.querySelector('.calendar-grid') !== null;");
                    if (check?.Trim('"') == "true")
                    {
                        containerReady = true;
                        DebugLogger.Log("HideExtraElementsAsync: Контейнер календаря найден");
                        break;
                    }
                    await Task.Delay(ContainerCheckDelayMs, cancellationToken);
                    attempt++;
                }

                // The timeout is only logged: the hide script still runs below, so it acts on
                // whatever elements already exist.
                if (!containerReady)
                {
                    DebugLogger.Log("HideExtraElementsAsync: Таймаут ожидания контейнера календаря");
                }

                var script = await _scriptLoader.LoadScriptAsync(Properties.Resources.js_HideElements, "hideElements.js", cancellationToken);
                await webView.ExecuteScriptAsync(script);
                DebugLogger.Log("HideExtraElementsAsync: Скрипт скрытия элементов выполнен");
            });
        }

        /// <summary>
        /// Перестраивает календарь (вертикальный, иконка над текстом) через JS (reorganizeCalendar.js).
        /// </summary>
        public async Task ReorganizeCalendarAsync(CancellationToken cancellationToken = default)
        {
            await Common.Utilities.ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                if (webView == null) return;

                // Reorganization applies only to the daily check-in page; on any other URL it
                // returns without running scripts.
                var currentUrl = webView.Source?.ToString() ?? "";
                if (!currentUrl.Contains("/daily-check-in/"))
                {
                    return;
                }

                bool containerExists = false;
                for (int i = 0; i < ContainerCheckMaxAttempts; i++)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    var exists = await webView.ExecuteScriptAsync("document.querySelector('.style_base__uDjdD') !== null;");
                    if (exists?.Trim('"') == "true")
                    {
                        containerExists = true;
                        break;
                    }
                    await Task.Delay(ContainerCheckDelayMs, cancellationToken);
                }

                // A missing container ends the method silently, with no log and no exception, so
                // callers cannot tell that nothing was changed.
                if (!containerExists)
                {
                    return;
                }

                // The same parameter set is passed to the script loader and also placed on the
                // page as window.__calendarParams, so the script can read it from either source.
                var parameters = new Dictionary<string, object>
                {
                    ["rowHeight"] = 190,
                    ["itemsPerRow"] = 11,
                    ["textOffsetX"] = 5,
                    ["textOffsetY"] = 1,
                    ["iconOffsetX"] = 11,
                    ["iconOffsetY"] = 20
                };

                var script = await _scriptLoader.LoadScriptWithParamsAsync(Properties.Resources.js_reorganiseCalendar, "reorganizeCalendar.js", parameters, cancellationToken);

                var jsonParams = Newtonsoft.Json.JsonConvert.SerializeObject(parameters);
                var setParamsScript = $"window.__calendarParams = {jsonParams};";
                await webView.ExecuteScriptAsync(setParamsScript);

                var result = await webView.ExecuteScriptAsync(script);
                // Trimming the outer quotes and unescaping \" turns a stringified result such as
                // "{\"success\":true}" into {"success":true}, which the check below searches.
                var cleanResult = result?.Trim('"')?.Replace("\\\"", "\"");

                // A failed or empty result is only logged. The method still completes normally, so
                // TransformCalendarAsync reports success.
                if (string.IsNullOrEmpty(cleanResult) || !cleanResult.Contains("\"success\":true"))
                {
                    Talritra.Logger.Log($"CalendarPageService: Ошибка перестройки календаря: {cleanResult}");
                }
            });
        }

        /// <summary>
        /// Применяет все преобразования (скрытие элементов + перестройка календаря).
        /// </summary>
        public async Task ApplyAllTransformationsAsync(CancellationToken cancellationToken = default)
        {
            // Hiding runs before reorganizing. Each call fetches the web view and enters the UI
            // helper on its own.
            await HideExtraElementsAsync(cancellationToken);
            await ReorganizeCalendarAsync(cancellationToken);
        }

        /// <summary>
        /// Восстанавливает преобразования после перезагрузки.
        /// </summary>
        public async Task RestoreTransformationsAsync(CancellationToken cancellationToken = default)
        {
            await Common.Utilities.ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                if (webView == null) return;

                // The presence of a .calendar-row element is taken as the sign that the
                // transformations already ran, and in that case nothing is reapplied.
                var isTransformed = await webView.ExecuteScriptAsync("document.querySelector('.calendar-row') !== null;");
                if (isTransformed?.Trim('"') == "true")
                {
                    return;
                }

                await ApplyAllTransformationsAsync(cancellationToken);
            });
        }

        /// <summary>
        /// Получает состояние DOM страницы.
        /// </summary>
        public async Task<string> GetDomReadyStateAsync(CancellationToken cancellationToken = default)
        {
            return await Common.Utilities.ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                // Returns unknown both when there is no web view and when the script result is
                // null.
                if (webView == null) return "unknown";
                var result = await webView.ExecuteScriptAsync("document.readyState");
                return result?.Trim('"') ?? "unknown";
            });
        }

        /// <summary>
        /// Получает текущий URL страницы.
        /// </summary>
        public async Task<string> GetCurrentUrlAsync(CancellationToken cancellationToken = default)
        {
            // Runs without the UI helper and returns an empty string instead of null, so the
            // orchestrator's Contains checks on the result are always on a real string.
            var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
            if (webView == null) return string.Empty;
            return webView.Source?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Проверяет, вошёл ли пользователь в игру (есть ли валидный sessionid).
        /// </summary>
        public async Task<bool> IsSessionValidAsync(CancellationToken cancellationToken = default)
        {
            return await Common.Utilities.ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                if (webView?.CookieManager == null)
                    return false;

                var cookies = await webView.CookieManager.GetCookiesAsync(TargetBaseUrl);
                // Only the first sessionid cookie found decides the result. It is false when the
                // cookie's expiry date is DateTime's default, and otherwise true only if the
                // expiry lies after local now; an expiry one hour ahead gives true, one that
                // passed a minute ago gives false.
                foreach (var cookie in cookies)
                {
                    if (cookie.Name == "sessionid")
                    {
                        if (cookie.Expires.Date == default(DateTime))
                        {
                            return false;
                        }
                        return cookie.Expires > DateTime.Now;
                    }
                }

                return false;
            });
        }

        /// <summary>
        /// Диагностическое логирование состояния авторизации (для отладки).
        /// </summary>
        public async Task<string> DiagnoseAuthStateAsync(CancellationToken cancellationToken = default)
        {
            // Builds a multi-line text report: the cookie count, then name, value length and
            // expiry for each cookie, then the current URL.
            return await Common.Utilities.ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                if (webView == null)
                    return "WebView is null";

                var result = new StringBuilder();
                result.AppendLine("=== DIAGNOSE AUTH STATE ===");

                var cookies = await webView.CookieManager.GetCookiesAsync(TargetBaseUrl);
                result.AppendLine($"Cookies count: {cookies.Count}");
                foreach (var cookie in cookies)
                {
                    result.AppendLine($"  Cookie: {cookie.Name}, length={cookie.Value?.Length}, expires={cookie.Expires}");
                }

                result.AppendLine($"Current URL: {await GetCurrentUrlAsync(cancellationToken)}");

                result.AppendLine("=== END DIAGNOSE ===");

                return result.ToString();
            });
        }

        /// <summary>
        /// Применяет зум страницы.
        /// </summary>
        public async Task ApplyZoomAsync(double zoomLevel, CancellationToken cancellationToken = default)
        {
            await Common.Utilities.ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                if (webView == null) return;

                // Levels within 0.001 of 1.0, for example 1.0005, remove the wrapper's whole
                // inline style attribute instead of setting scale(1).
                if (Math.Abs(zoomLevel - 1.0) < FloatEpsilon)
                {
                    var removeZoomScript = @"document.querySelector('.style_base__wrapper__eSJ4j')?.removeAttribute('style');";
                    await webView.ExecuteScriptAsync(removeZoomScript);
                }
                else
                {
                    // The invariant culture keeps the decimal point in the CSS, so 1.25 becomes
                    // scale(1.25) rather than scale(1,25) under a comma-decimal culture, which the
                    // CSS would not accept.
                    var zoomScript = $@"
                    (function() {{
                        var wrapper = document.querySelector('.style_base__wrapper__eSJ4j');
                        if (wrapper) {{
                            wrapper.style.transform = 'scale({zoomLevel.ToString(System.Globalization.CultureInfo.InvariantCulture)})';
                            wrapper.style.transformOrigin = 'top center';
                            wrapper.style.transition = 'transform 0.2s ease';
                        }}
                    }})();";
                    await webView.ExecuteScriptAsync(zoomScript);
                }
            });
        }

        /// <summary>
        /// Скрывает элементы страницы входа (hideLoginPageElements.js).
        /// </summary>
        public async Task HideLoginPageElementsAsync(CancellationToken cancellationToken = default)
        {
            await Common.Utilities.ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);
                if (webView == null) return;

                // Waits 500 ms before reading the URL, then runs the hiding script only if the
                // address still contains the expected sign-in path; otherwise it logs and returns.
                await Task.Delay(500, cancellationToken);

                var currentUrl = webView.Source?.ToString() ?? "";
                if (!currentUrl.Contains("talritra.ru/id/signin"))
                {
                    Talritra.Logger.Log($"CalendarPageService: Не страница входа, текущий URL: {currentUrl}");
                    return;
                }

                var script = await _scriptLoader.LoadScriptAsync(Properties.Resources.js_HideLoginPageElements, "hideLoginPageElements.js", cancellationToken);
                Talritra.Logger.Log($"CalendarPageService: Загружен скрипт hideLoginPageElements.js, длина={script?.Length}");

                var result = await webView.ExecuteScriptAsync(script);
                Talritra.Logger.Log($"CalendarPageService: Результат выполнения скрипта: {result}");
            });
        }
    }
}
