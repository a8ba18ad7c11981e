/*
 * Pushes two flags, first start and has clients, into the status view model of the clients panel.
 * Each setter, View included, writes both flags again, so View, IsFirstStart and HasClients can be
 * set in any order. HasClients is also refreshed from ClientsFactory whenever the clients
 * collection changes. Dispose clears View, which detaches that listener.
 */
using System;
using System.Collections.Specialized;
using Most.UI.View.Clients;

namespace Most.UI.Handlers.Clients
{
    /// <summary>
    /// Первый запуск: показывает на панели клиентов, что клиентов ещё нет, и следит за их
    /// появлением.
    /// </summary>
    public class FirstStart : IDisposable
    {
        #region Data
        private ClientsView view;
        private bool isFirstStart;
        private bool hasClients;
        #endregion

        #region Engine IDisposable
        public void Dispose()
        {
            View = null;
        }
        #endregion

        #region Properties
        public ClientsView View
        {
            get { return view; }
            set
            {
                // A same-reference assignment is ignored, so the collection handler is not
                // attached twice.
                if (!ReferenceEquals(view, value))
                {
                    Unsubscribe(view);
                    view = value;
                    Subscribe(view);
                    Update();
                }
            }
        }

        public bool IsFirstStart
        {
            get { return isFirstStart; }
            set
            {
                // There is no equality check here: setting the same value still rewrites both
                // flags on the view model.
                isFirstStart = value;
                Update();
            }
        }

        public bool HasClients
        {
            get { return hasClients; }
            set
            {
                hasClients = value;
                Update();
            }
        }
        #endregion

        #region Private Methods
        private void Subscribe(ClientsView view)
        {
            if (view?.Model != null)
            {
                view.Model.CollectionChanged += OnClientsChanged;
            }
        }

        private void Unsubscribe(ClientsView view)
        {
            if (view?.Model != null)
            {
                view.Model.CollectionChanged -= OnClientsChanged;
            }
        }

        private void OnClientsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The event arguments are not inspected. The answer comes from
            // ClientsFactory.HasClients and so covers any add, remove or reset.
            HasClients = Factories.ClientsFactory.HasClients;
        }

        private void Update()
        {
            var viewModel = View?.Status?.ViewModel;
            // Until the view and its status view model exist, the flags are only stored. They are
            // written out on a later setter call.
            if (viewModel == null)
            {
                return;
            }

            viewModel.IsFirstStart = IsFirstStart;
            viewModel.HasClients = HasClients;
        }
        #endregion
    }
}
