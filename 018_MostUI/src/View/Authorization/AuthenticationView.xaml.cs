using System.Windows.Controls;
using System.Windows;

using Most.Common.Services;
using Most.UI.ViewModel.Authorization;

namespace Most.UI.View.Authorization {
  public partial class AuthenticationView: UserControl {
    public AuthenticationView() {
      InitializeComponent();
    }

    /// <summary>
    /// A PasswordBox offers no binding for its text, so each change is handed to the view model.
    /// </summary>
    private void OnPasswordChanged(object sender, RoutedEventArgs e) {
      if(DataContext is AuthenticationViewModel viewModel) {
        viewModel.Password = PasswordBox.Password;
      }
    }
  }
}
