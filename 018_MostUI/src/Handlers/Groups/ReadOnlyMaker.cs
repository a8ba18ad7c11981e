/*
 * Decides whether the groups panel is editable and whether the modifications view is frozen, using
 * the modifications state and the active client's configuration. It watches three sources: the
 * groups view and its view model, the modifications view's state, and the clients view, whose
 * active client it follows through ActiveChanged. Each setter detaches handlers from the old
 * object, attaches them to the new one and recomputes. Every watched event ends in Update, which
 * does nothing until the modifications view, the client and the view model are all present.
 * Dispose clears the three sources, so no handlers stay attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talritra.Application;
using Most.UI.View;
using Most.UI.View.Clients;
using Most.UI.ViewModel;
using Most.Background.Modifications;

namespace Most.UI.Handlers.Groups
{
    public class ReadOnlyMaker : IDisposable
    {
        /// <summary>
        /// States in which the modifications view is not frozen; any other state freezes it and
        /// disables the groups. The set is public and can be changed, but a change only takes
        /// effect at the next Update.
        /// </summary>
        public HashSet<States> EnabledStates = new HashSet<States>
        {
            States.Ready,
            States.Changed,
            States.InternetError,
            States.CancelledByUser
        };

        #region Data
        private GroupsView view;
        private ModificationsView modifications;
        private ClientsView clients;
        private Engine.Model.Client client;
        #endregion

        #region Engine IDisposable
        /// <summary>
        /// Отписывается от событий
        /// </summary>
        public void Dispose()
        {
            // Clearing Clients first also sets Client to null through its setter, which removes
            // the configuration and container handlers from the old client.
            Clients = null;
            View = null;
            Modifications = null;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Read through View on each access, so a replaced view model is seen at once;
        /// OnViewModelChanged triggers the recompute.
        /// </summary>
        public GroupsViewModel ViewModel => View?.ViewModel;

        public GroupsView View
        {
            get { return view; }
            set
            {
                // Skipping an identical reference keeps the handler from being attached twice,
                // which would run Update twice per event and leave one subscription behind after a
                // single unsubscribe.
                if (!ReferenceEquals(view, value))
                {
                    Unsubscribe(view);
                    view = value;
                    Subscribe(view);
                    Update();
                }
            }
        }

        private void Subscribe(GroupsView view)
        {
            if (view != null)
            {
                view.ViewModelChanged += OnViewModelChanged;
            }
        }

        private void Unsubscribe(GroupsView view)
        {
            if (view != null)
            {
                view.ViewModelChanged -= OnViewModelChanged;
            }
        }

        public ModificationsView Modifications
        {
            get { return modifications; }
            set
            {
                if (!ReferenceEquals(modifications, value))
                {
                    Unsubscribe(modifications);
                    modifications = value;
                    Subscribe(modifications);
                    Update();
                }
            }
        }

        private void Subscribe(ModificationsView modifications)
        {
            if (modifications != null)
            {
                modifications.StateChanged += OnModificationsStateChanged;
            }
        }

        private void Unsubscribe(ModificationsView modifications)
        {
            if (modifications != null)
            {
                modifications.StateChanged -= OnModificationsStateChanged;
            }
        }

        /// <summary>
        /// Контекст отображаемых данных
        /// </summary>
        public ClientsView Clients
        {
            get { return clients; }
            set
            {
                if (!ReferenceEquals(clients, value))
                {
                    Unsubscribe(clients);
                    clients = value;
                    Subscribe(clients);
                    // Taking Active at once syncs the client without waiting for ActiveChanged;
                    // the Client setter then calls Update if the client differs.
                    Client = clients?.Active;
                }
            }
        }

        /// <summary>
        /// Подписывается на события
        /// </summary>
        private void Subscribe(ClientsView context)
        {
            if (context != null)
            {
                context.ActiveChanged += OnClientChanged;
            }
        }

        /// <summary>
        /// Отписывается от событий
        /// </summary>
        private void Unsubscribe(ClientsView context)
        {
            if (context != null)
            {
                context.ActiveChanged -= OnClientChanged;
            }
        }

        /// <summary>
        /// Активный клиент игры
        /// </summary>
        public Engine.Model.Client Client
        {
            get { return client; }
            // Protected, so outside code changes the client only by setting Clients or through
            // ActiveChanged.
            protected set
            {
                if (!ReferenceEquals(client, value))
                {
                    Unsubscribe(client);
                    client = value;
                    Subscribe(client);
                    Update();
                }
            }
        }

        /// <summary>
        /// Подписывается на события
        /// </summary>
        private void Subscribe(Engine.Model.Client client)
        {
            // A replaced or removed configuration changes IsEnabled.
            if (client != null)
            {
                client.ConfigurationChanged += OnConfigurationChanged;
            }
            // The container handler is attached only if the client has a Modifications object at
            // subscribe time; if that is null then, container changes are not followed for this
            // client.
            if ((client != null) && (client.Modifications != null))
            {
                client.Modifications.ContainerChanged += OnModificationsChanged;
            }
        }

        /// <summary>
        /// Отписывается от событий
        /// </summary>
        private void Unsubscribe(Engine.Model.Client client)
        {
            if (client != null)
            {
                client.ConfigurationChanged -= OnConfigurationChanged;
            }
            if ((client != null) && (client.Modifications != null))
            {
                client.Modifications.ContainerChanged -= OnModificationsChanged;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// ActiveChanged passes the new active client, which may be null; assigning it swaps the
        /// subscriptions and recomputes.
        /// </summary>
        private void OnClientChanged(object sender, Engine.Model.Client e)
        {
            Client = e;
        }

        private void OnModificationsChanged()
        {
            Update();
        }

        private void OnConfigurationChanged(object sender, Most.Configuration.Model.Configuration e)
        {
            Update();
        }

        private void OnModificationsStateChanged(object sender, States e)
        {
            Update();
        }

        private void OnViewModelChanged(object sender, GroupsViewModel e)
        {
            Update();
        }

        private void Update()
        {
            // If any of the three is missing, IsEnabled and IsFrozen keep their last values.
            if ((Modifications != null) && (Client != null) && (ViewModel != null))
            {
                // Example: Ready, Changed, InternetError or CancelledByUser leave the panel unfrozen. Downloading
                // freezes it and disables groups whether or not a configuration exists.
                var isFrozen = !EnabledStates.Contains(Modifications.State);
                var isConfigured = Client.Configuration != null;
                // Example: state Changed with no configuration gives isFrozen false and
                // isConfigured false, so the groups are disabled while the modifications view
                // stays unfrozen.
                ViewModel.IsEnabled = isConfigured && !isFrozen;
                Modifications.IsFrozen = isFrozen;
            }
        }

        #endregion
    }
}
