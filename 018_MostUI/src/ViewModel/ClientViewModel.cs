/*
 * Wraps engine client models for data binding. ClientViewModel shows one client's path, title,
 * platform and active flag, and ClientsViewModel mirrors a client collection as a list of those
 * wrappers. Setting ClientViewModel.Client moves the IsActiveChanged subscription from the old
 * model to the new one, so the view sees IsActive changes made on the model itself.
 * ClientsViewModel rebuilds its items whenever its Model is replaced, then follows the
 * collection's CollectionChanged event and re-announces NonEmptyClients after each change.
 */
using Talritra.Control.ViewModel;
using Talritra.Model;
using Most.Modification.Install;
using Most.Engine.Model;
using Most.UI.Model;

using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System;
using Most.UI.ViewModel.Settings;

namespace Most.UI.ViewModel
{
    public class ClientViewModel : ModificationGroupsModel
    {
        #region Client

        private Most.Engine.Model.Client _client;

        /// <summary>
        /// Hides the inherited Client member with the engine type and keeps the base Model in step.
        /// The old client is unsubscribed before the field is overwritten; otherwise it would keep
        /// calling OnIsActiveChanged on this wrapper. Assigning the same reference again does
        /// nothing, and null is accepted, which leaves no subscription.
        /// </summary>
        public new Most.Engine.Model.Client Client
        {
            get { return _client; }
            set
            {
                if (_client != value)
                {
                    Unsubscribe(_client);
                    _client = value;
                    Model = value;
                    Subscribe(value);
                    ModelChanged?.Invoke(this, value);
                }
            }
        }

        private void Subscribe(Most.Engine.Model.Client model)
        {
            if (model != null)
            {
                model.IsActiveChanged += OnIsActiveChanged;
            }
        }

        private void Unsubscribe(Most.Engine.Model.Client model)
        {
            if (model != null)
            {
                model.IsActiveChanged -= OnIsActiveChanged;
            }
        }

        public event EventHandler<Most.Engine.Model.Client> ModelChanged;

        #endregion Client

        #region Path

        /// <summary>
        /// Path, Title and Platform fall back to null, null and 0 while no client is set.
        /// </summary>
        public string Path => _client?.Path;

        #endregion Path

        #region Title

        public string Title => _client?.Title;

        #endregion Title

        #region Platform

        public PlatformType Platform => _client?.Platform ?? 0;

        #endregion Platform

        #region IsActive

        /// <summary>
        /// The setter only writes through to the model and raises nothing itself. The view is
        /// notified only when the model raises IsActiveChanged, which OnIsActiveChanged turns into
        /// PropertyChanged. With no client, writes are dropped and reads give false.
        /// </summary>
        public bool IsActive
        {
            get => _client?.IsActive ?? false;
            set
            {
                if (_client != null)
                {
                    _client.IsActive = value;
                }
            }
        }

        /// <summary>
        /// Ignores the passed value; bindings re-read IsActive through the getter.
        /// </summary>
        private void OnIsActiveChanged(object sender, Boolean isActive)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsActive)));
        }

        #endregion IsActive
    }

    public class ClientsViewModel : ObservableViewModel<Most.Engine.Model.Client, ClientViewModel>
    {
        private Most.Engine.Model.Clients model;

        #region Model

        /// <summary>
        /// Replacing the collection detaches from the old one, clears all wrappers and builds one
        /// wrapper per client of the new collection. It subscribes only after the copy loop, so the
        /// loop sees a fixed snapshot and every later change arrives through OnModelChanged.
        /// </summary>
        public Most.Engine.Model.Clients Model
        {
            get => model;
            set
            {
                if (model != value)
                {
                    if (model != null)
                        model.CollectionChanged -= OnModelChanged;

                    model = value;
                    Clear();

                    if (model != null)
                    {
                        foreach (var item in model)
                        {
                            Add(CreateViewModel(item));
                        }
                        model.CollectionChanged += OnModelChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Assigning through the Client setter means each new wrapper is already listening to its
        /// client's IsActiveChanged.
        /// </summary>
        protected override ClientViewModel CreateViewModel(Most.Engine.Model.Client client) =>
            new ClientViewModel
            {
                Client = client
            };

        protected override Most.Engine.Model.Client GetModel(ClientViewModel viewModel) => viewModel?.Client;

        #endregion Model

        #region OnModelChanged

        /// <summary>
        /// Lets the base class handle the change first, then announces NonEmptyClients, which has
        /// no backing store and is recomputed when read.
        /// </summary>
        protected override void OnModelChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnModelChanged(sender, e);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(NonEmptyClients)));
        }
        #endregion OnModelChanged

        #region NonEmptyClients

        /// <summary>
        /// Re-filtered on every enumeration. For example, three wrappers of which one client
        /// reports IsEmpty yield two.
        /// </summary>
        public IEnumerable<ClientViewModel> NonEmptyClients => this.Where(clientViewModel => !clientViewModel.Client.IsEmpty);

        #endregion NonEmptyClients
    }
}
