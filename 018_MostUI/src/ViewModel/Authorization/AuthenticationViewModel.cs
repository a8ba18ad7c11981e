/*
 * View model for the sign-in dialog. It gets the authentication and tray services from the service
 * locator, mirrors the service's state into bindable properties and turns commands into calls on
 * that service. Email and password sign-in, captcha retries and two-factor retries all pass
 * through LoginAsync. External providers start through AuthenticateExternalAsync, and a browser
 * dialog opens when the service raises OnInternalWebViewOpenUrl. On success, the browser dialog is
 * closed, a tray notice and a banner may show, OnAuthenticated fires and this dialog asks to close
 * with OK. After a failure, only the input tied to the failed state is cleared.
 */
using Talritra;
using Talritra.Extensions;
using Talritra.Helpers;
using Most.Common.Enums;
using Most.Common.Enums.States;
using Most.Common.Services;
using Most.Common.Services.AuthenticationService;
using Most.Common.Services.TrayService;
using Most.UI.Helpers.Infrastructure;
using RelayCommand = Most.UI.Helpers.Infrastructure.RelayCommand;
using Most.UI.Interfaces;
using Most.UI.ViewModel.Base;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Most.UI.ViewModel.Authorization
{
    public class AuthenticationViewModel : ClosableDialogContentViewModel, IAuthenticationViewModel
    {
        /// <summary>
        /// Raised after success handling has finished, including the banner wait, and just before
        /// the dialog requests close.
        /// </summary>
        public event EventHandler OnAuthenticated;

        /// <summary>
        /// Opened in the default browser by OpenAccountCommand.
        /// </summary>
        private const string UserAccountUrl = "https://talritra.ru/personal/?utm_source=mt-portal&utm_medium=global-nav";

        private IAuthenticationService _authService;
        private ITrayService _trayService;
        /// <summary>
        /// The browser dialog that is currently open, or null; CloseExternalAuthDialog sets it back
        /// to null.
        /// </summary>
        private IExternalAuthViewModel _externalAuth;
        /// <summary>
        /// Stops CloseExternalAuthDialog from running twice when the user's close and a close from
        /// code overlap; it is reset each time a new browser dialog opens.
        /// </summary>
        private bool _externalAuthClosing;
        /// <summary>
        /// The inputs start empty rather than null, so the CanX checks and bindings always see a
        /// string.
        /// </summary>
        private string _login = string.Empty;
        private string _password = string.Empty;
        private string _twoFactorCode = string.Empty;
        private string _captchaCode = string.Empty;

        private string _loadingMessage;
        private bool _showSuccessAuth;
        private Uri _captchaUrl;
        private bool _rememberUser;

        public override string Title
        {
            get
            {
                if ( IsAuthenticated )
                {
                    return Resources.Message("Most.Authentication.UserAccount.Title");
                }
                else
                {
                    return Resources.Message("Most.Authentication.Title");
                }
            }
        }

        /// <summary>
        /// Read directly from the service on each access. Title, the command checks and the banner
        /// all depend on it.
        /// </summary>
        public bool IsAuthenticated => _authService.IsAuthenticated;

        public AuthenticationViewModel()
        {
            _authService = Talritra.ServiceLocator.GetService<IAuthenticationService>();
            _trayService = Talritra.ServiceLocator.GetService<ITrayService>();
            // Event handlers are attached only when the service is found.
            if ( _authService != null )
            {
                _authService.OnCaptchaReceived += OnCaptchaChanged;
                _authService.PropertyChanged += OnAuthPropertyChanged;
                _authService.OnAuthenticated += OnSuccessfullyAuthenticate;
                _authService.OnLogout += OnLogout;

                _authService.OnInternalWebViewOpenUrl += OnInternalWebViewOpenUrl;
            }
        }

        private void OnInternalWebViewOpenUrl(object sender, string url)
        {
            // Clears the guard so that the newly created dialog can be closed later.
            _externalAuthClosing = false;

            _externalAuth = new ExternalAuthViewModel()
            { 
                Url = new Uri(url), 
            };

            _externalAuth.DialogClosed += OnExternalAuthDialogClosed;

            _dialogService.ShowBrowserWindow(_externalAuth);
        }

        private void OnExternalAuthDialogClosed(object sender, EventArgs e)
        {
            // Passes false because the window is already closing on its own, then cancels the
            // attempt. The CloseExternalAuthDialog call inside CancelAuth then returns at once,
            // since _externalAuth is already null.
            this.CloseExternalAuthDialog(false);
            this.CancelAuth();
        }

        private void CloseExternalAuthDialog(bool needToCloseDialog)
        {
            if ( _externalAuth == null || _externalAuthClosing )
            {
                return;
            }

            _externalAuthClosing = true;
            // Unsubscribing first means that any DialogClosed raised while closing from here is
            // not handled as the user cancelling the sign-in.
            _externalAuth.DialogClosed -= OnExternalAuthDialogClosed;

            _externalAuth?.Close(needToCloseDialog);
            _externalAuth = null;
        }

        private void OnLogout(object sender, EventArgs e)
        {
            this.ResetInputs();
            // Makes WPF query CanExecute again for the bound commands, because the cleared inputs
            // change which buttons are enabled.
            CommandManager.InvalidateRequerySuggested();
        }

        private async void OnSuccessfullyAuthenticate(object sender, EventArgs e)
        {
            this.CloseExternalAuthDialog(true);

            // For a restored session OnSuccessfullyAuth does nothing, so the dialog closes at
            // once. After a fresh sign-in the dialog closes only after the roughly 3-second
            // banner.
            await OnSuccessfullyAuth(_authService.IsSessionRestoringNow);

            OnAuthenticated?.Invoke(this, new EventArgs());

            this.OnRequestClose(System.Windows.MessageBoxResult.OK);
            CommandManager.InvalidateRequerySuggested();
        }

        private void OnAuthPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // AuthState drives ErrorMessage and IsErrorState, so all three are re-announced
            // together.
            if ( e.PropertyName == nameof(IAuthenticationService.AuthState) )
            {
                NotifyOfPropertyChange(nameof(AuthState));
                NotifyOfPropertyChange(nameof(ErrorMessage));
                NotifyOfPropertyChange(nameof(IsErrorState));
            }

            if ( e.PropertyName == nameof(IAuthenticationService.UserSession) )
            {
                NotifyOfPropertyChange(nameof(UserSession));
                NotifyOfPropertyChange(nameof(IsAuthenticated));
            }
        }

        private async Task OnSuccessfullyAuth(bool isRestore)
        {
            // The body runs on a pool thread and only for a fresh sign-in. It shows a tray notice
            // with the user name, sets the loading text, shows the banner, waits 3000 ms and then
            // hides the banner.
            await Task.Run(async () =>
            {
                if ( isRestore == false )
                {
                    string title = Resources.Message("Most.Authentication.Success.Notification.Title");
                    string message = Resources.Format("Most.Authentication.Success.Notification.Message.Format", UserSession.Username);
                    _trayService?.ShowNotification(title, message, System.Windows.Forms.ToolTipIcon.Info, true, 2000);

                    LoadingMessage = Resources.Message("Most.Authentication.Success.Loading.Message");
                    ShowSuccessAuth = true;
                    await Task.Delay(3000);
                    ShowSuccessAuth = false;
                }
            });
        }

        private void OnCaptchaChanged(object sender, string newCaptchaUrl)
        {
            // An empty or relative captcha URL throws here.
            CaptchaUrl = new Uri(newCaptchaUrl);
        }

        public string LoadingMessage
        {
            get => _loadingMessage;
            set => this.SetAndNotify(ref _loadingMessage, value);
        }

        public AuthenticationState AuthState => _authService.AuthState;

        public UserSession UserSession => _authService.UserSession;

        public string Login
        {
            get => _login;
            set => SetAndNotify(ref _login, value);
        }

        public string Password
        {
            get => _password;
            set => SetAndNotify(ref _password, value);
        }

        public string TwoFactorCode
        {
            get => _twoFactorCode;
            set => SetAndNotify(ref _twoFactorCode, value);
        }

        public string CaptchaCode
        {
            get => _captchaCode;
            set => SetAndNotify(ref _captchaCode, value);
        }

        public bool ShowSuccessAuth
        {
            get => _showSuccessAuth;
            set => SetAndNotify(ref _showSuccessAuth, value);
        }

        public string ErrorMessage
        {
            get
            {
                // Each error state maps to one resource text. Any other state, including success,
                // gives null, so the error text disappears.
                switch ( AuthState )
                {
                    case AuthenticationState.AuthenticationFailed:
                        return Resources.Message("Most.Authentication.Error.Failed.Message");
                    case AuthenticationState.IncorrectLoginPassword:
                        return Resources.Message("Most.Authentication.Error.IncorrectLoginPassword.Message");
                    case AuthenticationState.TwoFactorRequired:
                        return Resources.Message("Most.Authentication.Error.IncorrectTwoFactorCode.Message");
                    case AuthenticationState.CaptchaRequired:
                        return Resources.Message("Most.Authentication.Error.IncorrectCaptcha.Message");
                    case AuthenticationState.ProfileBanned:
                        return Resources.Message("Most.Authentication.Error.AccountBanned.Message");
                    case AuthenticationState.ProfileNotActivated:
                        return Resources.Message("Most.Authentication.Error.AccountNotActivated.Message");
                    case AuthenticationState.TemporaryBlocked:
                        return Resources.Message("Most.Authentication.Error.AccountLoginTemporaryLocked.Message");
                    default:
                        return null;
                }
            }
        }

        public bool IsErrorState
        {
            get
            {
                // Lists the same seven states that ErrorMessage maps; keep the two lists in step.
                if (
                        AuthState == AuthenticationState.IncorrectLoginPassword ||
                        AuthState == AuthenticationState.TwoFactorRequired ||
                        AuthState == AuthenticationState.CaptchaRequired ||
                        AuthState == AuthenticationState.AuthenticationFailed ||
                        AuthState == AuthenticationState.ProfileBanned ||
                        AuthState == AuthenticationState.ProfileNotActivated ||
                        AuthState == AuthenticationState.TemporaryBlocked
                )
                    return true;

                return false;
            }
        }

        public Uri CaptchaUrl
        {
            get => _captchaUrl;
            set => SetAndNotify(ref _captchaUrl, value);
        }

        public bool RememberUser
        {
            get => _rememberUser;
            set => SetAndNotify(ref _rememberUser, value);
        }

        public ICommand LogInCommand
        {
            // A new RelayCommand object is created on each read of this property, and the same
            // holds for the other command properties.
            get { return new RelayCommand(LogIn, CanLogIn); }
        }

        public ICommand LogOutCommand
        {
            get { return new RelayCommand(LogOut, null); }
        }

        public ICommand ApplyTwoFactorCodeCommand
        {
            get { return new RelayCommand(ApplyTwoFactorCode, CanApplyTwoFactor); }
        }

        public ICommand ApplyCaptchaCommand
        {
            get { return new RelayCommand(ApplyCaptcha, CanApplyCaptcha); }
        }

        public ICommand RefreshCaptchaCommand
        {
            get { return new RelayCommand(RefreshCaptcha, null); }
        }

        public ICommand CancelAuthCommand
        {
            get { return new RelayCommand(CancelAuth, null); }
        }

        public ICommand CancelExternalAuthCommand
        {
            // Does the same thing as CancelAuthCommand, but it is enabled only while the service
            // reports an external provider.
            get { return new RelayCommand(CancelAuth, CanExternalCancelAuth); }
        }

        public ICommand ExternalLogInVKCommand
        {
            get { return new RelayCommand(LogInByVK, null); }
        }

        public ICommand ExternalLogInYandexCommand
        {
            get { return new RelayCommand(LogInYandex, null); }
        }

        public ICommand ExternalLogInSberCommand
        {
            get { return new RelayCommand(LogInSber, null); }
        }

        public ICommand LogInPhoneNumberCommand
        {
            get { return new RelayCommand(LogInPhoneNumber, null); }
        }

        public ICommand LogInTalritraCommand
        {
            get { return new RelayCommand(LogInTalritra, null); }
        }

        public ICommand OpenAccountCommand
        {
            get { return new RelayCommand(OpenAccount, null); }
        }

        private bool CanLogIn()
        {
            return !string.IsNullOrEmpty(Login) && Login.IsEmail() && !string.IsNullOrEmpty(Password) && Password.Length >= 6;
        }

        private async void LogIn()
        {
            await LoginAsync(null, null);
        }

        private async Task LoginAsync(string captchaCode, string twoFactorCode)
        {
            LoadingMessage = Resources.Message("Most.Authentication.ButtonTitleEnterInProgress.Message");
            // The captcha type is MODULE only when a captcha code is given. The last argument is
            // true only for the first attempt, when neither code is given. For example,
            // ApplyTwoFactorCode passes null and "123456", which gives NONE and false.
            ChallengeType captchaType = String.IsNullOrEmpty(captchaCode) ? ChallengeType.NONE : ChallengeType.MODULE;
            await _authService.AuthenticateAsync(Login, Password, RememberUser, captchaCode, twoFactorCode, captchaType, 
                String.IsNullOrEmpty(captchaCode) && String.IsNullOrEmpty(twoFactorCode));
            // AuthState now holds the outcome of the attempt, and only the inputs tied to that
            // outcome are cleared.
            ResetInputsOnError(AuthState);
        }

        public async void LogOut()
        {
            try
            {
                LoadingMessage = Resources.Message("Most.Authentication.ButtonTitleExitInProgress.Message");
                await _authService.LogoutAsync();
            }
            finally
            {
                // The finally block clears the inputs and closes the dialog with Cancel even if
                // LogoutAsync throws; that exception still escapes this async void method.
                this.ResetInputs();
                this.OnRequestClose(System.Windows.MessageBoxResult.Cancel);
            }
        }

        private bool CanApplyTwoFactor()
        {
            // A two-factor code shorter than 6 characters, such as "12345", keeps the command
            // disabled.
            return !string.IsNullOrEmpty(TwoFactorCode) && TwoFactorCode.Length >= 6;
        }

        private async void ApplyTwoFactorCode()
        {
            await LoginAsync(null, TwoFactorCode);
        }

        private bool CanApplyCaptcha()
        {
            // A captcha needs at least 7 characters before it can be submitted.
            return !string.IsNullOrEmpty(CaptchaCode) && CaptchaCode.Length >= 7;
        }

        private async void ApplyCaptcha()
        {
            await LoginAsync(CaptchaCode, null);
        }

        private async void RefreshCaptcha()
        {
            await _authService.RefreshCaptchaAsync();
        }

        private void CancelAuth()
        {
            // The service cancels first; after that the browser dialog is closed from code and all
            // inputs are cleared.
            _authService.CancelAuth();
            this.CloseExternalAuthDialog(true);
            ResetInputs();
        }

        private bool CanExternalCancelAuth()
        {
            if (_authService.ExternalType == ExternalServiceType.NONE)
                return false;
            return true;
        }

        private void ResetInputs()
        {
            // Login is kept on purpose, so the user does not have to type it again.
            Password = string.Empty;
            CaptchaCode = string.Empty;
            TwoFactorCode = string.Empty;
            RememberUser = false;
            // Points the captcha at an empty page rather than null.
            CaptchaUrl = new Uri("about:blank");
        }

        private void ResetInputsOnError(AuthenticationState state)
        {
            // Does nothing unless the current AuthState is an error; the switch itself uses the
            // state argument that was passed in.
            if ( IsErrorState == false )
                return;

            switch ( state )
            {
                case AuthenticationState.CaptchaRequired:
                    CaptchaCode = string.Empty;
                    break;

                case AuthenticationState.TwoFactorRequired:
                    TwoFactorCode = string.Empty;
                    break;

                case AuthenticationState.IncorrectLoginPassword:
                    Password = string.Empty;
                    break;

                default:
                    // Every other error state clears all inputs except Login. For example,
                    // IncorrectLoginPassword clears only Password, while ProfileBanned clears
                    // everything.
                    ResetInputs();
                    break;
            }
        }

        private async void LogInByVK()
        {
            await LogInByExternalService(ExternalServiceType.VK);
        }

        private async void LogInYandex()
        {
            await LogInByExternalService(ExternalServiceType.YANDEX);
        }

        private async void LogInSber()
        {
            await LogInByExternalService(ExternalServiceType.SBER);
        }

        private async void LogInPhoneNumber()
        {
            await LogInByExternalService(ExternalServiceType.PHONE);
        }

        private async void LogInTalritra()
        {
            await LogInByExternalService(ExternalServiceType.TALRITRA);
        }

        private async void OpenAccount()
        {
            var psi = new ProcessStartInfo(UserAccountUrl)
            {
                UseShellExecute = true,
            };

            // With UseShellExecute set, the URL opens in the user's default browser rather than
            // being started as a program.
            System.Diagnostics.Process.Start(psi);
        }

        private async Task LogInByExternalService(ExternalServiceType serviceType)
        {
            LoadingMessage = Resources.Message("Most.Authentication.WaitForBrowser.Message");
            // False means the external flow did not start, so the error-linked inputs are cleared.
            // When it is true, nothing more happens here, and later steps arrive through the
            // service's events.
            var isLoginStarted = await _authService.AuthenticateExternalAsync(serviceType);
            if ( isLoginStarted == false )
            {
                ResetInputsOnError(AuthState);
            }
        }
    }
}
