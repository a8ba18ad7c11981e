/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Most.UI.View.Authorization {
  public partial class ExternalAuthView: UserControl {
    public ExternalAuthView() {
      InitializeComponent();
    }
  }
}
