using System;
using Most.UI.View;
using Most.UI.View.Clients;

namespace Most.UI.Handlers.Modifications
{
    /// <summary>
    /// Shows the active client's modifications on the modifications page, following every change
    /// of the active client.
    /// </summary>
    public class Selector : IDisposable
    {
        #region Data
        private readonly ClientsView clients;
        private readonly ModificationsView view;
        #endregion

        /// <summary>
        /// Reads Context.MainView, so the Clients and Modifications views must already exist.
        /// </summary>
        public Selector()
        {
            clients = Context.MainView.Clients;
            view = Context.MainView.Modifications;

            if (clients != null)
            {
                clients.ActiveChanged += OnActiveChanged;
                Select(clients.Active);
            }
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
        }
        #endregion

        private void OnActiveChanged(object sender, Engine.Model.Client e) => Select(e);

        private void Select(Engine.Model.Client client)
        {
            if (view != null)
            {
                view.Model = client?.Modifications;
            }
        }
    }
}
