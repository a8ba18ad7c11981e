/*
 * Code-behind for a client entry whose expander toggles when clicked or pressed with the left
 * mouse button.
 */
using Most.UI.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Most.UI.View
{
    /// <summary>
    /// Interaction logic for ClientView.xaml
    /// </summary>
    public partial class ClientView : UserControl
    {
        public ClientView()
        {
            InitializeComponent();
        }

        private void OnExpanderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            InvertExpander(sender);
        }

        private void OnExpanderClick(object sender, RoutedEventArgs e)
        {
            InvertExpander(sender);
        }

        private void InvertExpander(object sender)
        {
            // Only a ClientViewModel data context is flipped; any other sender or data context is
            // ignored.
            ClientViewModel viewModel = (sender as FrameworkElement)?.DataContext as ClientViewModel;
            if (viewModel != null)
            {
                viewModel.IsExpanded = !viewModel.IsExpanded;
            }
        }
    }
}
