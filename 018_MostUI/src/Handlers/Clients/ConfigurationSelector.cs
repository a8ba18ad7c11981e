/*
 * Assigns configurations through two settable view properties. Each setter moves the event
 * subscription from the old view to the new one and then re-selects for every client, so Clients
 * and Configurations can be set in either order. Clients are also handled one at a time as they
 * are added to the client list. Dispose sets both properties to null, which unsubscribes from both
 * views, and the following Update returns early.
 */
using System;
using Most.UI.Factories;
using Most.UI.View;
using Most.UI.View.Clients;

namespace Most.UI.Handlers.Clients
{
    /// <summary>
    /// Назначает клиентам конфигурации: каждому клиенту достается актуальная конфигурация его
    /// региона, когда загружаются конфигурации или меняется список клиентов.
    /// </summary>
    public class ConfigurationSelector : IDisposable
    {
        #region Data
        private ClientsView clients;
        private ConfigurationsView configurations;
        #endregion

        #region Engine IDisposable
        /// <summary>
        /// Отписывается от событий
        /// </summary>
        public void Dispose()
        {
            Clients = null;
            Configurations = null;
        }
        #endregion

        #region Properties
        public ClientsView Clients
        {
            get { return clients; }
            set
            {
                // Comparing references makes assigning the same view a no-op, so the handler is
                // never attached twice.
                if (!ReferenceEquals(clients, value))
                {
                    Unsubscribe(clients);
                    clients = value;
                    Subscribe(clients);
                    Update();
                }
            }
        }

        public ConfigurationsView Configurations
        {
            get { return configurations; }
            set
            {
                if (!ReferenceEquals(configurations, value))
                {
                    Unsubscribe(configurations);
                    configurations = value;
                    Subscribe(configurations);
                    Update();
                }
            }
        }
        #endregion

        #region Subscriptions
        private void Subscribe(ClientsView view)
        {
            // Only the list's Added event is followed, read from the view's Model at the moment of
            // subscribing. A view without a Model is not followed.
            if (view?.Model != null)
            {
                view.Model.Added += OnClientAdded;
            }
        }

        private void Unsubscribe(ClientsView view)
        {
            if (view?.Model != null)
            {
                view.Model.Added -= OnClientAdded;
            }
        }

        private void Subscribe(ConfigurationsView view)
        {
            if (view != null)
            {
                // Any new configuration set re-runs selection for every client through Update.
                view.ModelChanged += OnConfigurationsChanged;
            }
        }

        private void Unsubscribe(ConfigurationsView view)
        {
            if (view != null)
            {
                view.ModelChanged -= OnConfigurationsChanged;
            }
        }
        #endregion

        #region Event Handlers
        private void OnConfigurationsChanged(object sender, Most.Configuration.Model.Configurations e) => Update();

        /// <summary>
        /// A newly added client gets its configuration at once, without re-selecting the others.
        /// </summary>
        private void OnClientAdded(object sender, Engine.Model.Client e) => Select(e);
        #endregion

        #region Private Methods
        /// <summary>
        /// Nothing happens until both views are set and the configurations are loaded.
        /// </summary>
        private void Update()
        {
            if (Clients?.Model == null || Configurations?.Model == null)
            {
                return;
            }

            // Every client is selected again, so an existing Configuration is overwritten with the
            // factory's current choice.
            foreach (var client in Clients.Model)
            {
                Select(client);
            }
        }

        private void Select(Engine.Model.Client client)
        {
            // Empty clients, and clients seen before configurations are loaded, are skipped. They
            // are picked up by Update once the configurations arrive.
            if (client == null || client.IsEmpty || Configurations?.Model == null)
            {
                return;
            }

            // ConfigurationsFactory.Select decides which configuration fits the client. This class
            // only decides when that choice is made.
            client.Configuration = ConfigurationsFactory.Select(client);
        }
        #endregion
    }
}
