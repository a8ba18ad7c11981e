/*
 * Rebuilds the play panel's view model from the active client. The constructor reads the Clients
 * and Configurations views from Context.MainView once and subscribes to their events. It then
 * renders the current client before any event fires. Dispose detaches from those same instances,
 * so a view later replaced on MainView is not followed.
 */
using System;
using Most.UI.Factories;
using Most.UI.View.Client;
using Most.UI.View.Clients;
using ConfigurationStates = Most.Background.Configurations.Model.States;

namespace Most.UI.Handlers.Client
{
    /// <summary>
    /// Keeps the play panel on the active client: a new view model, with its play status, is
    /// built whenever the active client changes or the configurations change state.
    /// </summary>
    public class ClientChangedHandler : IDisposable
    {
        #region Data
        private readonly ClientPlayView view;
        private readonly ClientsView clients;
        private readonly View.ConfigurationsView configurations;
        #endregion

        public ClientChangedHandler(ClientPlayView view)
        {
            this.view = view;
            // Context.MainView must already be set when this runs. Either view may be null, and
            // its event is then simply not followed.
            clients = Context.MainView.Clients;
            configurations = Context.MainView.Configurations;

            if (clients != null)
            {
                clients.ActiveChanged += OnActiveChanged;
            }

            if (configurations != null)
            {
                configurations.StateChanged += OnConfigurationsStateChanged;
            }

            // Draws the initial state at once. With no Clients view, the factory receives null.
            Update(clients?.Active);
        }

        #region Engine IDisposable
        /// <summary>
        /// Отписывается от событий
        /// </summary>
        public void Dispose()
        {
            if (clients != null)
            {
                clients.ActiveChanged -= OnActiveChanged;
            }

            if (configurations != null)
            {
                configurations.StateChanged -= OnConfigurationsStateChanged;
            }
        }
        #endregion

        #region Event Handlers
        private void OnActiveChanged(object sender, Engine.Model.Client e) => Update(e);

        /// <summary>
        /// The state argument is ignored. The panel is rebuilt from whichever client is active now,
        /// so its play status matches the new configuration state.
        /// </summary>
        private void OnConfigurationsStateChanged(object sender, ConfigurationStates e) => Update(clients?.Active);
        #endregion

        private void Update(Engine.Model.Client client)
        {
            if (view == null)
            {
                return;
            }

            // Each update replaces the whole view model instead of changing the old one.
            view.ViewModel = ClientPlayFactory.ViewModel(client);
        }
    }
}
