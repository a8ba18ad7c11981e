/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Most.UI.View.Presets {
  public partial class EnterPresetInfoView: UserControl {
    public EnterPresetInfoView() {
      InitializeComponent();
    }
  }
}
