using System.Windows.Controls;
using System.Windows;

using Most.Common.Services;

namespace Most.UI.View.Authorization {
  public partial class AuthenticationView: UserControl {
    public AuthenticationView() {
    }
  }
}
