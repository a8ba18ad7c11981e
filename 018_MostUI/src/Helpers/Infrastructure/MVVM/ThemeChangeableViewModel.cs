using System;
using Most.UI.Interfaces;
using Most.UI.Model;

namespace Most.UI.Helpers.Infrastructure.MVVM
{
    /// <summary>
    /// View model told about theme switches: OnThemeChanged runs after each IThemeService.ThemeChanged
    /// until UnsubscribeFromThemeChanges. Without a theme service nothing is subscribed.
    /// </summary>
    public abstract class ThemeChangeableViewModel : ViewModelBase
    {
        private readonly IThemeService _themeService;

        protected ThemeChangeableViewModel()
            : this(Talritra.ServiceLocator.Provider?.GetService(typeof(IThemeService)) as IThemeService)
        {
        }

        protected ThemeChangeableViewModel(IThemeService themeService)
        {
            _themeService = themeService;
            if (_themeService != null)
            {
                // The service keeps a reference to this view model until
                // UnsubscribeFromThemeChanges is called.
                _themeService.ThemeChanged += OnThemeChanged;
            }
        }

        /// <summary>
        /// Without a service this is default(ThemeKind).
        /// </summary>
        protected ThemeKind CurrentTheme => _themeService?.CurrentTheme ?? default(ThemeKind);

        protected virtual void OnThemeChanged(ThemeKind newTheme)
        {
        }

        protected void UnsubscribeFromThemeChanges()
        {
            // Repeated calls are harmless; removing a handler that is not attached does nothing.
            if (_themeService != null)
            {
                _themeService.ThemeChanged -= OnThemeChanged;
            }
        }
    }
}
