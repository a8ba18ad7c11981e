/*
 * Sets each group's hint in the groups view model to the localized name of the matching
 * configuration item of the active client. It follows the groups view, the clients view and its
 * active client, and the application language. Every change from these ends in Update, which looks
 * up each group's Key in the configuration. Setters detach from the old object before attaching to
 * the new one, and Dispose clears Clients and View so the handlers are removed.
 */
using System;
using Talritra.Application;
using Most.Configuration.Model;
using Most.Engine.Model;
using Most.UI.View;
using Most.UI.View.Clients;
using Most.UI.ViewModel;

namespace Most.UI.Handlers.Groups
{
    using Client = Most.Engine.Model.Client;
    using Language = Talritra.Application.Language;

    /// <summary>
    /// Полезная подсказка, дополнительная информация
    /// </summary>
    public class UpdateHints : IDisposable
    {
        #region Data
        private GroupsView view;
        private ClientsView clients;
        private Client client;
        #endregion

        #region Engine IDisposable
        /// <summary>
        /// Отписывается от событий
        /// </summary>
        public void Dispose()
        {
            Clients = null;
            View = null;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Read through View on each access, so Update always fills the view model that is current.
        /// </summary>
        public GroupsViewModel ViewModel => View?.ViewModel;

        public GroupsView View
        {
            get { return view; }
            set
            {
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

        /// <summary>
        /// Конфигурация к которой синхронизируется вид
        /// </summary>
        public Most.Configuration.Model.Configuration Configuration => Clients?.Active?.Configuration;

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
                    // Assigning the new active client triggers Update through the Client setter,
                    // so hints refresh when the clients view is replaced.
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
                // The handler for the static Language.NameChanged event is attached and removed
                // together with the clients view. Clearing Clients in Dispose is therefore what
                // releases this object from the static event.
                Language.NameChanged += OnLanguageChanged;
            }
        }

        /// <summary>
        /// Отписывается от событий
        /// </summary>
        private void Unsubscribe(ClientsView context)
        {
            if (context != null)
            {
                Language.NameChanged -= OnLanguageChanged;
                context.ActiveChanged -= OnClientChanged;
            }
        }

        /// <summary>
        /// Активный клиент игры
        /// </summary>
        public Client Client
        {
            get { return client; }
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
        private void Subscribe(Client client)
        {
            if (client != null)
            {
                client.ConfigurationChanged += OnConfigurationChanged;
            }
        }

        /// <summary>
        /// Отписывается от событий
        /// </summary>
        private void Unsubscribe(Client client)
        {
            if (client != null)
            {
                client.ConfigurationChanged -= OnConfigurationChanged;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// A language switch changes LocalizedName, so every hint is rebuilt.
        /// </summary>
        private void OnLanguageChanged(object sender, string e)
        {
            Update();
        }

        private void OnClientChanged(object sender, Client e)
        {
            // The new active client may be null; the setter swaps the configuration handler and
            // recomputes.
            Client = e;
        }

        private void OnConfigurationChanged(object sender, Most.Configuration.Model.Configuration e)
        {
            Update();
        }

        private void OnViewModelChanged(object sender, GroupsViewModel e)
        {
            Update();
        }

        private void Update()
        {
            // Configuration is read from Clients.Active, not from the client field; both follow
            // Active. Without a configuration or view model, the hints keep their previous text.
            if ((Configuration != null) && (ViewModel != null))
            {
                var culture = Language.Name;

                // Enumerates the groups in the view model; null entries are skipped.
                foreach (GroupViewModel container in ViewModel)
                {
                    if (container != null)
                    {
                        // A key with no matching item sets Hint to null, which clears any earlier
                        // hint.
                        var item = Configuration.Find(container.Key);
                        container.Hint = item?.LocalizedName;
                    }
                }
            }
        }

        #endregion
    }
}
