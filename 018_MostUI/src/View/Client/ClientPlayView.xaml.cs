/*
 * Code-behind for the client play panel: setting Model builds a new view model through
 * ClientPlayFactory and makes it the DataContext, so bindings follow the new client.
 */
using System.Windows.Controls;
using Most.UI.Factories;
using Most.UI.Handlers.Client;
using Most.UI.ViewModel;

namespace Most.UI.View.Client
{
    /// <summary>
    /// Interaction logic for ClientPlayView.xaml
    /// </summary>
    public partial class ClientPlayView : UserControl
    {
        private Engine.Model.Client model;

        public ClientPlayHandlers Handler;

        public ClientPlayView()
        {
            InitializeComponent();
        }

        public Engine.Model.Client Model
        {
            get => model;
            set
            {
                // Assigning the same client again keeps the current view model, and a null client
                // is passed to the factory unchanged.
                if (model != value)
                {
                    model = value;
                    ViewModel = ClientPlayFactory.ViewModel(value);
                }
            }
        }

        public ClientPlayViewModel ViewModel
        {
            get => DataContext as ClientPlayViewModel;
            set => DataContext = value;
        }
    }
}
