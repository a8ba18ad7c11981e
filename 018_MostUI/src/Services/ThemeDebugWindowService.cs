/*
 * Creates one theme debug window on the first show or toggle, wiring it to the theme configuration
 * service, and forwards show, hide and toggle calls to it. Visibility and focus queries report
 * false until the window exists.
 */
using Most.UI.Interfaces;
using Most.UI.View.Debug;

namespace Most.UI.Services
{
    public class ThemeDebugWindowService : IThemeDebugWindowService
    {
        private readonly IThemeConfigurationService _themeConfigurationService;
        /// <summary>
        /// Null until the first ToggleWindow or ShowWindow call; HideWindow and the two properties
        /// handle that null case.
        /// </summary>
        private ThemeDebugWindow _debugWindow;
        private bool _isInitialized;

        public ThemeDebugWindowService(IThemeConfigurationService themeConfigurationService)
        {
            _themeConfigurationService = themeConfigurationService;
        }

        /// <summary>
        /// Инициализировать или вернуть существующее окно
        /// </summary>
        private void EnsureWindowInitialized()
        {
            // Either condition leads to a new window; once the flag is set and the field is
            // non-null, later calls reuse the same instance.
            if (!_isInitialized || _debugWindow == null)
            {
                _debugWindow = new ThemeDebugWindow(_themeConfigurationService);
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Переключить видимость окна--
        /// </summary>
        public void ToggleWindow()
        {
            EnsureWindowInitialized();
            _debugWindow.ToggleWindow();
        }

        /// <summary>
        /// Показать окно--
        /// </summary>
        public void ShowWindow()
        {
            EnsureWindowInitialized();
            _debugWindow.ShowWindow();
        }

        /// <summary>
        /// Скрыть окно--
        /// </summary>
        public void HideWindow()
        {
            // Hiding never creates the window, and a window that is already hidden is left alone.
            if (_debugWindow != null && _debugWindow.IsVisible)
            {
                _debugWindow.HideWindow();
            }
        }

        /// <summary>
        /// Окно сейчас видимо?--
        /// </summary>
        public bool IsWindowVisible => _debugWindow != null && _debugWindow.IsVisible;

        /// <summary>
        /// Окно в фокусе?--
        /// </summary>
        public bool IsWindowActive => _debugWindow != null && _debugWindow.IsActive;
    }
}
