using System.Linq;
using System.Windows.Controls;
using Most.UI.Handlers.Menu;
using Most.UI.Model;
using Most.UI.ViewModel;

namespace Most.UI.View
{
    /// <summary>
    /// Interaction logic for MenuView.xaml: the main window's navigation menu.
    /// </summary>
    public partial class MenuView : UserControl
    {
        private MenuViewModel viewModel;

        public MenuHandlers Handler;

        public MenuView()
        {
            InitializeComponent();
        }

        public MenuViewModel ViewModel
        {
            get => viewModel;
            set => DataContext = viewModel = value;
        }

        /// <summary>
        /// The menu model shown now, chosen by the view model's state.
        /// </summary>
        public NavigationMenuModel Model => viewModel?.Model;

        /// <summary>
        /// The items of the normal menu, found by name; null when the menu has no such item.
        /// </summary>
        public MenuItemModel Clients => Find("Menu.Item.Clients");

        public MenuItemModel Modifications => Find("Menu.Item.Modifications");

        public MenuItemModel Calendar => Find("Menu.Item.Calendar");

        private MenuItemModel Find(string name) => viewModel?.Normal?.Cast<MenuItemModel>().FirstOrDefault(item => item.Name == name);
    }
}
