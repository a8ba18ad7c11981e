/*
 * WPF user control whose content comes entirely from its XAML markup.
 */
using System.Windows.Controls;

namespace Most.UI.View
{
    public partial class InstalledModificationsView : UserControl
    {
        public InstalledModificationsView()
        {
            // Loads the XAML-defined child elements; without this call the control stays empty.
            InitializeComponent();
        }
    }
}
