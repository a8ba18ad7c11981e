using System.Windows.Controls;
using Talritra.Control;
using Most.UI.Factories.Settings;
using Most.UI.Handlers.Settings;
using Most.UI.Model;
using Most.UI.ViewModel.Settings;

namespace Most.UI.View.Settings
{
    /// <summary>
    /// Interaction logic for SettingsMenuView.xaml: the side menu of the settings page.
    /// </summary>
    public partial class SettingsMenuView : UserControl
    {
        private SettingsMenuModel model;

        public SettingsMenuHandlers Handler;

        public SettingsMenuView()
        {
            InitializeComponent();
        }

        public SettingsMenuModel Model
        {
            get => model;
            set
            {
                if (model != value)
                {
                    model = value;
                    ViewModel = SettingsMenuFactory.ViewModel(value);
                }
            }
        }

        public MenuViewModel ViewModel
        {
            get => DataContext as MenuViewModel;
            protected set => DataContext = value;
        }

        /// <summary>
        /// The view whose content the menu items switch.
        /// </summary>
        public IView Holder { get; set; }
    }
}
