/*
 * Code-behind for the general settings page, whose view model is its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Most.UI.ViewModel.Settings;

namespace Most.UI.View.Settings
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml: the general settings page.
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        public SettingsViewModel ViewModel
        {
            get => DataContext as SettingsViewModel;
            set => DataContext = value;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs the view model's load command with no parameter; without a view model nothing
            // happens.
            ViewModel?.OnLoadedCommand.Execute(null);
        }
    }
}
