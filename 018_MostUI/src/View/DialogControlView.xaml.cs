/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Most.UI.View {
  public partial class DialogControlView: UserControl {
    public DialogControlView() {
      InitializeComponent();
    }
  }
}
