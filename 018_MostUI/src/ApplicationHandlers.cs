/*
 * Wires the main view's sub-views to their behavior. On construction it sets a global context
 * handler first, then gives each sub-view, the settings views and the window menu a handler built
 * by its factory.
 */
using Talritra.Interfaces;
using Most.UI.View;

namespace Most.UI
{
    public class ApplicationHandlers
    {
        public ApplicationHandlers(MainView view)
        {
            Talritra.CAT.Context.Handler = Talritra.CAT.Factory.Context.Handler();

            view.Clients.Handler = global::Most.UI.Factories.ClientsFactory.Handler();
            // Only the Application, Configurations and Play factories are handed the view they
            // will serve; the other factories take no argument.
            view.Application.Handler = global::Most.UI.Factories.ApplicationFactory.Handler(view.Application);
            view.Configurations.Handler = global::Most.UI.Factories.ConfigurationsFactory.Handler(view.Configurations);
            view.Modifications.Handler = global::Most.UI.Factories.ModificationsFactory.Handler();
            view.Modifications.Groups.Handler = global::Most.UI.Factories.GroupsFactory.Handler();
            view.Modifications.Status.Play.Handler = Most.UI.Factories.ClientPlayFactory.Handler(view.Modifications.Status.Play);

            Context.SettingsContext.TraceRouteView.Handler = global::Most.UI.Factories.Settings.TraceRouteFactory.Handler();
            Context.SettingsContext.SettingsMenuView.Handler = global::Most.UI.Factories.Settings.SettingsMenuFactory.Handler();
            view.MainWindow.Menu.Handler = global::Most.UI.Factories.MenuFactory.Handler();
        }
    }
}
