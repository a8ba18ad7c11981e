/*
 * Code-behind for a dialog that only loads its XAML.
 */
using System.Windows;

namespace Most.UI.View
{
    public partial class DialogView
    {
        public DialogView()
            => InitializeComponent();
    }
}
