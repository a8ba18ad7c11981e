using System;
using System.Windows.Controls;
using Most.UI.Handlers.Clients;
using Most.UI.ViewModel;

namespace Most.UI.View.Clients
{
    /// <summary>
    /// Interaction logic for ClientsView.xaml
    /// </summary>
    public partial class ClientsView : UserControl
    {
        private Engine.Model.Clients model;

        public ClientsHandlers Handler;

        public ClientsView()
        {
            InitializeComponent();
            DataContext = ViewModel;
        }

        public ClientsViewModel ViewModel { get; } = new ClientsViewModel();

        public Engine.Model.Clients Model
        {
            get => model;
            set
            {
                if (model != value)
                {
                    // The view listens to one client list at a time; its active client is
                    // announced as this view's.
                    if (model != null)
                    {
                        model.ActiveChanged -= OnActiveChanged;
                    }

                    model = value;
                    ViewModel.Model = value;

                    if (model != null)
                    {
                        model.ActiveChanged += OnActiveChanged;
                    }

                    ActiveChanged?.Invoke(this, Active);
                }
            }
        }

        /// <summary>
        /// The active client of the list, or null while there is no list.
        /// </summary>
        public Engine.Model.Client Active => model?.Active;

        public event EventHandler<Engine.Model.Client> ActiveChanged;

        private void OnActiveChanged(object sender, Engine.Model.Client e) => ActiveChanged?.Invoke(this, e);
    }
}
