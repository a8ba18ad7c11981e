/*
 * Binds the clients status panel to a view model it creates itself.
 */
using System.Windows.Controls;
using Most.UI.ViewModel;

namespace Most.UI.View.Clients
{
    /// <summary>
    /// Interaction logic for ClientsStatusView.xaml
    /// </summary>
    public partial class ClientsStatusView : UserControl
    {
        public ClientsStatusView()
        {
            InitializeComponent();
            // Initializers run before the constructor body, so ViewModel is already set here.
            DataContext = ViewModel;
        }

        public ClientsStatusViewModel ViewModel { get; } = new ClientsStatusViewModel();
    }
}
