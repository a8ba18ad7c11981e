using System.Windows;
using System.Windows.Controls;
using Most.UI.ViewModel;

namespace Most.UI.View.Settings
{
    /// <summary>
    /// Interaction logic for UpdatesView.xaml: the update news of the active client's
    /// configuration.
    /// </summary>
    public partial class UpdatesView : UserControl
    {
        private UpdatesViewModel viewModel;

        public UpdatesView()
        {
            InitializeComponent();
        }

        public UpdatesViewModel ViewModel
        {
            get => viewModel;
            set
            {
                if (viewModel != value)
                {
                    if (viewModel != null)
                    {
                        viewModel.ConfigurationChanged -= OnConfigurationChanged;
                        viewModel.LanguageChanged -= OnLanguageChanged;
                    }

                    DataContext = viewModel = value;

                    if (viewModel != null)
                    {
                        viewModel.ConfigurationChanged += OnConfigurationChanged;
                        viewModel.LanguageChanged += OnLanguageChanged;
                    }
                }
            }
        }

        private void OnConfigurationChanged(object sender, Configuration.Model.Configuration e) => Refresh();

        private void OnLanguageChanged(object sender, string e) => Refresh();

        private void OnLoaded(object sender, RoutedEventArgs e) => Refresh();

        /// <summary>
        /// The news page is built again from the view model each time; nothing is shown until the
        /// page has been loaded once.
        /// </summary>
        private void Refresh()
        {
            if (viewModel != null && IsLoaded)
            {
                Browser.NavigateToString(viewModel.HTMLFull);
            }
        }
    }
}
