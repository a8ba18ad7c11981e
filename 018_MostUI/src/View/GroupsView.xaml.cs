using System;
using System.Windows.Controls;
using Talritra.Control.ViewModel;
using Most.Modification.Model;
using Most.UI.Factories;
using Most.UI.Handlers.Groups;
using Most.UI.ViewModel;

namespace Most.UI.View
{
    /// <summary>
    /// Interaction logic for GroupsView.xaml
    /// </summary>
    public partial class GroupsView : UserControl
    {
        private Groups model;
        private GroupsViewModel viewModel;
        private GroupsHandlers handler;
        private Engine.Model.Client client;

        public GroupsView()
        {
            InitializeComponent();
        }

        public Groups Model
        {
            get => model;
            set
            {
                if (model != value)
                {
                    model = value;
                    ViewModel = GroupsFactory.ViewModel(value);
                }
            }
        }

        public GroupsViewModel ViewModel
        {
            get => viewModel;
            set
            {
                if (viewModel != value)
                {
                    if (viewModel != null)
                    {
                        viewModel.ActiveChanged -= OnActiveChanged;
                    }

                    DataContext = viewModel = value;

                    if (viewModel != null)
                    {
                        viewModel.ActiveChanged += OnActiveChanged;
                    }

                    ViewModelChanged?.Invoke(this, value);
                }
            }
        }

        public event EventHandler<GroupsViewModel> ViewModelChanged;

        /// <summary>
        /// The handlers are set once every view exists; from then on the modifications page
        /// shows the active group of the active client, and a new client's modifications.
        /// </summary>
        public GroupsHandlers Handler
        {
            get => handler;
            set
            {
                var modifications = Context.MainView?.Modifications;
                if (modifications != null)
                {
                    modifications.ModelChanged -= OnModificationsChanged;
                }

                handler = value;

                if (handler != null && modifications != null)
                {
                    modifications.ModelChanged += OnModificationsChanged;
                    Client = Context.MainView.Clients?.Active;
                    Show(ViewModel?.Active);
                }
            }
        }

        /// <summary>
        /// The client shown; its tree is built again when its configuration arrives or changes.
        /// </summary>
        private Engine.Model.Client Client
        {
            set
            {
                if (client != value)
                {
                    if (client != null)
                    {
                        client.ConfigurationChanged -= OnConfigurationChanged;
                    }

                    client = value;

                    if (client != null)
                    {
                        client.ConfigurationChanged += OnConfigurationChanged;
                    }
                }
            }
        }

        private void OnActiveChanged(object sender, IImageItem<Group> e) => Show(e);

        private void OnModificationsChanged(object sender, Engine.Model.Modifications e)
        {
            Client = Context.MainView.Clients?.Active;
            Show(ViewModel?.Active);
        }

        private void OnConfigurationChanged(object sender, Most.Configuration.Model.Configuration e) => Show(ViewModel?.Active);

        /// <summary>
        /// Puts the group's modification tree on the modifications page. Nothing is shown before
        /// the main view exists or while no group or client is chosen.
        /// </summary>
        private void Show(IImageItem<Group> group)
        {
            var modifications = Context.MainView?.Modifications;
            var client = Context.MainView?.Clients?.Active;
            if (modifications == null || group == null || client?.Modifications == null)
            {
                return;
            }

            // The installed (selected) mods start checked, which also records their conflicts.
            modifications.ViewModel = ModificationsItemFactory.Build(ModificationsItemFactory.Generate(Talritra.Application.Language.Name, group.Key, client), client.Modifications.Selected);
        }
    }
}
