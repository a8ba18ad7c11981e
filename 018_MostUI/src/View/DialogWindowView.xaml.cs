/*
 * Code-behind for a window that only loads its XAML-defined content.
 */
using System.Windows;

namespace Most.UI.View {
  public partial class DialogWindowView: Window {
    public DialogWindowView() {
      InitializeComponent();
    }
  }
}
