/*
 * Sends the current app theme into the calendar WebView, reduced to the string light or dark, and
 * then runs a script loaded from resources.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Most.UI.Interfaces;
using Most.UI.Properties;
using Most.UI.Services.Scripts;

namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Сервис для управления темой календаря.
    /// </summary>
    public class CalendarThemeService : ICalendarThemeService
    {
        private readonly IWebViewProvider _webViewProvider;
        private readonly IScriptLoader _scriptLoader;
        private readonly IThemeService _themeService;

        public CalendarThemeService(
            IWebViewProvider webViewProvider,
            IScriptLoader scriptLoader,
            IThemeService themeService)
        {
            _webViewProvider = webViewProvider;
            _scriptLoader = scriptLoader;
            _themeService = themeService;
        }

        /// <summary>
        /// Применяет фон темы на страницу календаря.
        /// </summary>
        public async Task ApplyThemeBackgroundAsync(CancellationToken cancellationToken = default)
        {
            // The theme is read before awaiting the WebView, so the value sent is the one current
            // when the call starts.
            var theme = GetCurrentTheme();
            var webView = await _webViewProvider.GetWebViewAsync(cancellationToken);

            // Загружаем скрипт из ресурсов через IScriptLoader
            var js = await _scriptLoader.LoadScriptAsync(Resources.js_SetThemeBackground, "setThemeBackground.js", cancellationToken);

            // Устанавливаем переменную темы
            var setThemeScript = "window.__calendarTheme = '" + theme + "';";
            // The global variable is set in a separate call before the loaded script executes.
            await webView.ExecuteScriptAsync(setThemeScript);

            // Выполняем скрипт
            await webView.ExecuteScriptAsync(js);
        }

        /// <summary>
        /// Получает текущую тему.
        /// </summary>
        public string GetCurrentTheme()
        {
            try
            {
                if (_themeService == null)
                {
                    // A missing theme service falls back to dark, as does any exception below.
                    return "dark";
                }

                var theme = _themeService.CurrentTheme.ToString();
                // Only a theme whose name is Light, in any letter case, maps to light; every other
                // value, such as Dark, gives dark.
                return theme.Equals("Light", StringComparison.OrdinalIgnoreCase) ? "light" : "dark";
            }
            catch
            {
                return "dark";
            }
        }
    }
}
