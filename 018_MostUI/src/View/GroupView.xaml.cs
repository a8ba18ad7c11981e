using System.Windows;
using System.Windows.Controls;
using Most.UI.ViewModel;

namespace Most.UI.View
{
    /// <summary>
    /// Interaction logic for GroupView.xaml: the modification tree of the chosen group.
    /// </summary>
    public partial class GroupView : UserControl
    {
        public GroupView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A click on an item's check box switches it (a partly checked item is cleared). A
        /// read-only tree is left as it is.
        /// </summary>
        private void OnItemCheckClick(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is ModificationsItemViewModel item && !item.IsReadOnly)
            {
                item.SwitchStatus();
            }
        }
    }
}
