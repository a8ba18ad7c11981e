using System.Windows.Controls;

namespace Most.UI.View
{
    /// <summary>
    /// The view of MessageBoxViewModel: title, message and one button per result.
    /// </summary>
    public partial class MessageBoxView : UserControl
    {
        public MessageBoxView()
        {
            InitializeComponent();
        }
    }
}
