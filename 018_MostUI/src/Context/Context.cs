using Most.UI.View.Settings;

namespace Most.UI
{
    /// <summary>
    /// The application's views: the main view, set by the App once it is built, and the settings
    /// pages, set by SettingsMainViewFactory.
    /// </summary>
    public static class Context
    {
        public static MainView MainView { get; set; }

        public static SettingsViewsContext SettingsContext { get; } = new SettingsViewsContext();
    }

    /// <summary>
    /// The settings pages and the side menu that switches between them.
    /// </summary>
    public class SettingsViewsContext
    {
        public SettingsView SettingsView { get; set; }

        public InformationView InformationView { get; set; }

        public TraceRouteView TraceRouteView { get; set; }

        public UpdatesView UpdatesView { get; set; }

        public SettingsMenuView SettingsMenuView { get; set; }
    }
}
