/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using Talritra;

using System.Windows.Controls;

namespace Most.UI.View.Presets {
  public partial class PresetsView: UserControl {
    public PresetsView() {
      InitializeComponent();
    }
  }
}
