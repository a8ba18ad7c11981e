/*
 * Signs a user in to a remote account service through token requests and keeps the resulting
 * UserSession alive. Password login posts credentials to the token endpoint, and error replies go
 * through ProcessErrorResponse, which may solve a proof-of-work challenge and resend, ask for a
 * captcha, or ask for a two-factor code; each step shows up in AuthState and events so the UI can
 * call AuthenticateAsync again. External login issues a game ticket, opens a sign-in page in a
 * browser or web view, and polls until the ticket yields an encrypted token that is exchanged for
 * a session. Each non-null assignment to UserSession arms a one-shot timer that either refreshes
 * the tokens or logs out shortly before expiry, and sessions are saved to and restored from
 * ISessionStorage. One HttpClientHandler, and with it one cookie container, is shared by the main
 * client and the short-lived external clients until Reset replaces it.
 */
using Talritra;
using Talritra.Application.ViewModel;
using Most.Common.Enums.States;
using Most.Common.Services.AuthenticationService.Challenge;
using Most.Common.Services.Initialization;
using Most.Common.Services.SystemInfo;
using Most.Common.Utilities.Authorization;
using Most.Engine.Services;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using UriBuilder = System.UriBuilder;
using Process = System.Diagnostics.Process;

namespace Most.Common.Services.AuthenticationService
{
    /// <summary>
    /// Derives from PropertyChangedBase so that AuthState, ExternalType and UserSession raise
    /// change notifications through SetAndNotify; the other fields are plain state. The timer
    /// handlers run on thread-pool threads and read and write the same fields as the calls made by
    /// the UI.
    /// </summary>
    public class AuthenticationService
        : PropertyChangedBase, IAuthenticationService
    {
        private readonly ISessionStorage _sessionStorage;
        private readonly IPowSolver _powSolver;
        private readonly IInitializationCoordinator _initCoordinator;
        private readonly IWindowsSystemInfoService _systemInfoService;
        /// <summary>
        /// Single-shot timer replaced on each StartRefreshTimer call; its Elapsed handler is either
        /// RefreshUserByTimer or ExitUserByTimer, chosen when it is created.
        /// </summary>
        private System.Timers.Timer RefreshTimer;
        /// <summary>
        /// The main client and the temporary external clients wrap this handler with disposeHandler
        /// false, so cookies collected during login stay in one container that GetUserSessionAsync
        /// later copies into the session.
        /// </summary>
        private HttpClientHandler? _httpClientHandler;
        private HttpClient? _httpClient;
        /// <summary>
        /// Local listener started for the external flow on the fixed port; GetAuthDataAsync,
        /// CancelAuth and Close close it.
        /// </summary>
        private HttpListener? _httpServer;
        /// <summary>
        /// Cancelled by CancelAuth and replaced with a fresh source at the start of each login
        /// attempt, so an earlier cancel does not abort the next attempt. Only the ticket polling
        /// loop in StartPollGameTicket checks it.
        /// </summary>
        private CancellationTokenSource? _cancellation;
        /// <summary>
        /// Log line prefixes; each is used through string.Format with the message as the {0}
        /// argument.
        /// </summary>
        private const string SessionLogFormat = "[Auth][Session]:{0}";
        private const string AuthLogFormat = "[Auth]:{0}";
        private const string AuthExternalLogFormat = "[Auth][External]:{0}";
        private const string LogoutLogFormat = "[Auth][Logout]:{0}";
        private const string ChallengeLogFormat = "[Auth][Challenge]:{0}";
        private const string RefreshLogFormat = "[Auth][Refresh]:{0}";
        private const string RefreshTimerLogFormat = "[Auth][RefreshTimer]:{0}";
        private const string CopyCookiesLogFormat = "[Auth][Copy cookies]:{0}";
        /// <summary>
        /// Setting: root address of the sign-in service.
        /// </summary>
        public static string BaseUrl { get; set; } = "https://talritra.ru/id";
        /// <summary>
        /// Read on each use, so a later change to BaseUrl affects URLs built afterwards, while the
        /// HttpClient BaseAddress keeps the value it had at the last Reset.
        /// </summary>
        private static string _baseUrl => BaseUrl;
        /// <summary>
        /// Paths appended to _baseUrl. The token endpoint serves the password grant, the token
        /// exchange grant and the refresh grant; the challenge endpoint takes a type query of
        /// captcha or pow.
        /// </summary>
        private const string _tokenEndpoint = "/api/v2/account/credentials/create/oauth/token/";
        private const string _logoutEndpoint = "/api/v2/account/credentials/revoke/oauth/token/";
        private const string _challengeEndpoint = "/api/v2/account/credentials/create/oauth/token/challenge/create/";
        private const string _accountInfoEndpoint = "/api/v2/account/info/";
        private const string _externalTicketIssueEndpoint = "/api/v2/game/ticket/issue/";
        private const string _externalTicketConsumeEndpoint = "/api/v2/game/ticket/consume/";
        private const string _signInEndpoint = "/signin/game/";
        private const string _signInPhoneEndpoint = "/signin/game/phone/";
        /// <summary>
        /// Upper bound in milliseconds for polling a Location URL; with the one-second delay used
        /// there that is at most 20 polls.
        /// </summary>
        private const int _responseUserDataMaxTimeToWait = 20000;
        /// <summary>
        /// Sent as client_id and client_secret with every token, revoke and refresh request.
        /// </summary>
        private const string _clientId = "YOUR_CLIENT_ID";
        private const string _clientSecret = "YOUR_CLIENT_SECRET";
        /// <summary>
        /// The challenge key arrives in this header on challenge replies and is sent back under it
        /// with the answer.
        /// </summary>
        private const string _challengeHeaderName = "X-WG-Challenge-Key";
        /// <summary>
        /// Kept as a string because it goes both into the listener prefix and into the game_port
        /// query parameter, so the port named in the sign-in URL is the one the listener binds.
        /// </summary>
        private const string _httpServerPort = "60000";
        /// <summary>
        /// Sent as the game value both in the ticket issue request and in the sign-in URL.
        /// </summary>
        private const string _gameIdentifier = "wgc";
        /// <summary>
        /// Random AES-128 key made once per instance in the constructor. It is sent as token_secret
        /// when the ticket is issued and consumed, and the same key decrypts token_encrypted in
        /// GetAuthDataAsync, so all three must use this one value.
        /// </summary>
        private string _externalTokenSecret;
        /// <summary>
        /// Set by AuthenticateAsync; it decides whether a password session is saved and, in the
        /// UserSession setter, whether the timer refreshes or logs out.
        /// </summary>
        private bool RememberUser;
        /// <summary>
        /// Number of automatic proof-of-work attempts allowed before falling back to captcha.
        /// ActualPowCount counts them and is cleared when a session is set, on cancel, and when the
        /// limit is hit.
        /// </summary>
        private const int MaxPowCount = 1;
        private int ActualPowCount;
        /// <summary>
        /// Last challenge type and answer. They persist between public AuthenticateAsync calls
        /// unless overwritten, so a retry that passes None and an empty code resends the previous
        /// answer.
        /// </summary>
        private ChallengeType ChallengeType;
        /// <summary>
        /// Set from the ticket issue reply: the ticket goes into the sign-in URL and each consume
        /// request, and the expiry bounds the polling loop.
        /// </summary>
        private string? ExternalGameTicket;
        private DateTime ExternalExpiresIn;
        /// <summary>
        /// HttpListener prefixes must end with a slash, as this one does.
        /// </summary>
        private static string _localServerUrl => $"http://127.0.0.1:{_httpServerPort}/";
        /// <summary>
        /// Relative captcha path from the challenge reply; it is made absolute only in the
        /// OnCaptchaReceived argument.
        /// </summary>
        private string? CaptchaUrl { get; set; }
        /// <summary>
        /// Taken from the challenge reply header by UpdateChallengeKey and sent back when an answer
        /// is submitted; it also keys the proof-of-work solver's input and result.
        /// </summary>
        private string? ChallengeKey { get; set; }
        /// <summary>
        /// Stored from a twofactor_required error body and sent together with otp_code on the next
        /// login that carries a two-factor code.
        /// </summary>
        private string? TwofactorToken { get; set; }
        /// <summary>
        /// Kept so that GetNewPow can resend the same credentials after solving a challenge without
        /// asking the caller again.
        /// </summary>
        private string? UserEmail { get; set; }
        private string? UserPassword { get; set; }
        private ExternalServiceType _externalType;
        /// <summary>
        /// Reset builds the handler and the HttpClient that the request methods dereference with
        /// '!', so it must run here before any of them is used. With no coordinator passed, a new
        /// InitializationCoordinator is created.
        /// </summary>
        public AuthenticationService(
            ISessionStorage sessionStorage,
            IPowSolver powSolver,
            IWindowsSystemInfoService systemInfoService,
            IInitializationCoordinator? initCoordinator = null)
        {
            _sessionStorage = sessionStorage;
            _sessionStorage.LogFormat = SessionLogFormat;

            _cancellation = new CancellationTokenSource();
            _powSolver = powSolver;
            _externalTokenSecret = EncryptionHelper.GenerateAes128Key();
            _initCoordinator = initCoordinator ?? new InitializationCoordinator();
            _systemInfoService = systemInfoService;
            Reset();
        }
        /// <summary>
        /// Resolved from the service locator on each access, so it can be null;
        /// RestoreUserSessionAsync calls it with '?.'.
        /// </summary>
        private ISettingsService _settingsService => Talritra.ServiceLocator.GetService<ISettingsService>();
        public event EventHandler<string>? OnInternalWebViewOpenUrl;
        public event EventHandler? OnAuthenticated;
        public event EventHandler? OnLogout;
        public event EventHandler<string>? OnCaptchaReceived;
        public event EventHandler<UserSession>? OnSessionRefreshed;
        public event EventHandler<System.Exception>? OnRefreshFailed;
        private string ChallengeCode = string.Empty;
        /// <summary>
        /// True during restore and during a timed refresh; the UserSession setter reads it to
        /// choose refresh over logout for the timer.
        /// </summary>
        public bool IsSessionRestoringNow { get; set; }
        /// <summary>
        /// Set when the current session came from storage, directly or through a refresh; cleared
        /// on logout.
        /// </summary>
        public bool IsRestoredSession { get; set; }
        /// <summary>
        /// True only when a session exists and its IsValid holds, so a loaded but expired session
        /// counts as not authenticated.
        /// </summary>
        public bool IsAuthenticated => UserSession != null && UserSession.IsValid;
        public string UserAgent
        {
            get
            {
                // Looked up on each read; when the application or its version is unavailable the
                // version falls back to 1.0 after the fixed prefix. Reset adds it once to the main
                // client's default headers, while the external requests add it per request.
                var version = ServiceLocator.GetService<global::Talritra.Application.CurrentApplication>()
                    ?.AssemblyInfo?.Version ?? "1.0";
                return $"Tanki.Most-Ru/{version}";
            }
        }

        public ExternalServiceType ExternalType
        {
            get
            {
                return _externalType;
            }
            set
            {
                SetAndNotify(ref _externalType, value);
            }
        }
        private AuthenticationState authState;
        public AuthenticationState AuthState
        {
            get
            {
                return authState;
            }
            set
            {
                SetAndNotify(ref authState, value);
            }
        }

        private UserSession? _userSession;

        /// <summary>
        /// Assigning a session is what completes a login: the setter notifies, sets Success, fires
        /// OnAuthenticated and arms the timer. Refresh is chosen when the user asked to be
        /// remembered or a restore or timed refresh is in progress; otherwise the timer logs out.
        /// Null sets state None and does not stop the timer, which is why LogoutAsync stops it
        /// first.
        /// </summary>
        public UserSession? UserSession
        {
            get => _userSession;
            set
            {
                SetAndNotify(ref _userSession, value);
                try
                {
                    if (UserSession != null)
                    {
                        AuthState = AuthenticationState.Success;
                        OnAuthenticated?.Invoke(this, EventArgs.Empty);

                        // The timer fires one minute before ExpiresAt. If expires_in was missing
                        // or under 60 seconds, this span is zero or negative, and the timer fires
                        // at once.
                        var timeBeforeCheck = _userSession.ExpiresAt.AddMinutes(-1) - DateTime.UtcNow;
                        StartRefreshTimer(timeBeforeCheck, RememberUser || IsSessionRestoringNow);
                    }
                    else
                    {
                        AuthState = AuthenticationState.None;
                    }
                }
                finally
                {
                    // Cleared even if the block above throws, so the next login attempt starts
                    // with the full proof-of-work allowance.
                    ActualPowCount = 0;
                }
            }
        }
        /// <summary>
        /// When the system info service reports the platform as unsupported, the URL goes to the
        /// operating system's default handler through shell execute; otherwise it is passed to
        /// OnInternalWebViewOpenUrl subscribers, and with no subscriber nothing opens it.
        /// </summary>
        private void OpenUrlByInternalWeb(string urlToOpen)
        {
            if(_systemInfoService.IsUnsupported)
            {
                Process.Start(new ProcessStartInfo(urlToOpen) { UseShellExecute = true });
                return;
            }
            OnInternalWebViewOpenUrl?.Invoke(this, urlToOpen);
        }
        /// <summary>
        /// Every cookie in the shared handler's container, or an empty sequence when there is no
        /// handler or container.
        /// </summary>
        private IEnumerable<Cookie> httpHandlerCookies => _httpClientHandler?.CookieContainer?.GetAllCookies()?.OfType<Cookie>() ?? [];
        /// <summary>
        /// Entry point of the browser-based flow. ExternalType is set before AuthExternalAsync
        /// because FillExternalUrl picks the sign-in page from it. The session is saved in every
        /// success case, while RememberUser keeps its previous value, so the timer follows the last
        /// password login's choice, or logs out when it is false.
        /// </summary>
        public async Task<bool> AuthenticateExternalAsync(ExternalServiceType serviceType)
        {
            ResetCancellationToken();
            ExternalType = serviceType;
            AuthState = AuthenticationState.WaitForBrowser;
            Logger.Log(string.Format(AuthExternalLogFormat, $"Выполняется вход с помощью сервиса {serviceType}"));
            var authenticateResult = await AuthExternalAsync(serviceType);
            if (authenticateResult == null)
            {
                return false;
            }
            // Assigning the session arms the timer before it is saved to storage.
            UserSession = authenticateResult;
            Logger.Log(string.Format(AuthExternalLogFormat, $"Успешно выполнен вход пользователя {authenticateResult.Username} с помощью сервиса {serviceType}"));
            await _sessionStorage.SaveSessionAsync(UserSession);
            return true;
        }
        /// <summary>
        /// Public entry for password login and for each retry after a challenge or two-factor
        /// prompt. firstAuthCall forces the stored challenge type and code to the passed values,
        /// clearing leftovers from an earlier attempt; otherwise a None type or empty code keeps
        /// the stored ones. Example: after a captcha prompt the UI calls with Captcha and the typed
        /// text, and a later call with a two-factor code and None still resends that captcha
        /// answer.
        /// </summary>
        public async Task<bool> AuthenticateAsync(string username, string password, bool rememberUser, string challengeCode, string twoFactorCode, ChallengeType challengeType = ChallengeType.None, bool firstAuthCall = false)
        {
            ResetCancellationToken();
            AuthState = AuthenticationState.InProgress;
            Logger.Log(string.Format(AuthLogFormat, $"Выполняется вход логину/паролю"));
            if (challengeType == ChallengeType.Pow || challengeType == ChallengeType.Captcha)
            {
                Logger.Log(string.Format(AuthLogFormat, $"а также challenge - {challengeType} и код {challengeCode}"));
            }
            UserEmail = username;
            UserPassword = password;
            RememberUser = rememberUser;
            if (challengeType != ChallengeType.None || firstAuthCall)
            {
                ChallengeType = challengeType;
            }
            if (!string.IsNullOrEmpty(challengeCode) || firstAuthCall)
            {
                ChallengeCode = challengeCode;
            }
            // Calls the private overload, which may recurse through GetNewPow; it returns null
            // whenever a further user step is needed, and AuthState then tells which step.
            var authenticateResult = await AuthenticateAsync(ChallengeCode, ChallengeType, twoFactorCode);

            if (authenticateResult == null)
            {
                return false;
            }
            UserSession = authenticateResult;
            Logger.Log(string.Format(AuthLogFormat, $"Успешно выполнен вход пользователя " + authenticateResult.Username));
            // Password sessions are kept in storage only on request; when false, the timer armed
            // by the setter will log the user out before expiry.
            if (rememberUser)
            {
                await _sessionStorage.SaveSessionAsync(authenticateResult);
            }

            return true;
        }
        /// <summary>
        /// Revokes the access token on the server, then clears local state whatever the outcome,
        /// since the finally block runs after network errors and non-success replies alike.
        /// </summary>
        public async Task LogoutAsync()
        {
            if (UserSession == null)
            {
                DebugLogger.Log(string.Format(LogoutLogFormat, $"UserSession уже null, выход"));
                return;
            }
            // Stopped first so no further timer event is scheduled for the session that is being
            // removed.
            StopRefreshTimer();
            Logger.Log(string.Format(LogoutLogFormat, $"Выполняется выход из пользователя " + UserSession.Username));
            
            AuthState = AuthenticationState.InProgress;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl + _logoutEndpoint))
                {
                    var parameters = new Dictionary<string, string>
                    {
                        ["client_id"] = _clientId,
                        ["client_secret"] = _clientSecret,
                        ["token"] = UserSession.AccessToken,
                        ["token_type_hint"] = "access_token"
                    };

                    request.Content = new FormUrlEncodedContent(parameters);

                    var response = await _httpClient!.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        Logger.Log(string.Format(LogoutLogFormat, $"Выход пользователя " + UserSession.Username + " выполнен"));
                    }
                    else
                    {
                        Logger.Log(string.Format(LogoutLogFormat, $"Ошибка при выходе. StatusCode - {response.StatusCode}"));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format(LogoutLogFormat, $"Ошибка при выходе: " + ex.Message));
            }
            finally
            {
                IsRestoredSession = false;
                // Reset disposes the handler and client and makes new ones, discarding every
                // cookie of this session; it has to come after the revoke request, which uses the
                // old client.
                Reset();
                await _sessionStorage.ClearSessionAsync();
                // Assigning null through the setter sets AuthState None; RememberUser is then
                // cleared so the next login decides afresh.
                UserSession = null;
                RememberUser = false;
                AuthState = AuthenticationState.None;
                OnLogout?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Checks a session against the account info endpoint with its access token as Bearer. An
        /// invalid session returns false without a request, and any exception also counts as
        /// invalid. Neither UserSession nor AuthState is changed.
        /// </summary>
        public async Task<bool> ValidateSessionAsync(UserSession session)
        {
            if (!session.IsValid)
            {
                return false;
            }
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, _baseUrl + _accountInfoEndpoint);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", session.AccessToken);

                var response = await _httpClient!.SendAsync(request);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Requests a captcha as a first request, so the state becomes CaptchaNeeded rather than
        /// IncorrectCaptcha.
        /// </summary>
        public Task RefreshCaptchaAsync()
        {
            return GetNewCaptcha();
        }
        /// <summary>
        /// Tries the stored session in order: nothing stored, still valid, or refreshable.
        /// IsSessionRestoringNow stays true throughout so any UserSession assignment here arms a
        /// refresh timer even if the user never chose to be remembered. A stored session that is
        /// neither valid nor refreshed is removed from storage; an exception leaves storage
        /// untouched.
        /// </summary>
        public async Task<bool> RestoreUserSessionAsync()
        {
            try
            {
                Logger.Log(string.Format(SessionLogFormat, $"Проверка сохраненной сессии"));
                IsSessionRestoringNow = true;
                var savedSession = await _sessionStorage.LoadSessionAsync();
                if (savedSession == null)
                {
                    Logger.Log(string.Format(SessionLogFormat, $"Не удалось получить данные о пользователе. Необходим ввод логина и пароля"));
                    UserSession = null;
                    AuthState = AuthenticationState.None;
                    return false;
                }
                else if (savedSession.IsValid)
                {
                    UserSession = savedSession;
                    IsRestoredSession = true;
                    Logger.Log(string.Format(SessionLogFormat, $"Сессия пользователя " + UserSession.Username + " успешно восстановлена"));
                    return true;
                }
                else if (savedSession.NeedsRefresh)
                {
                    // On success RefreshUserSession assigns UserSession and saves it itself.
                    var refreshed = await RefreshUserSession(savedSession);
                    if (refreshed)
                    {
                        IsRestoredSession = true;
                        return true;
                    }
                }

                // Reached when the stored session is neither valid nor needs refresh, or when the
                // refresh failed.
                Logger.Log(string.Format(SessionLogFormat, "Не удалось обновить токен с помощью RefreshToken. Необходим ввод логина и пароля"));
                UserSession = null;
                AuthState = AuthenticationState.None;
                await _sessionStorage.ClearSessionAsync();
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format(SessionLogFormat, $"Ошибка восстановления сессии: {ex.Message}"));
                return false;
            }
            finally
            {
                // Runs on every path, exceptions included, so the coordinator is told the restore
                // finished; the user data folder call receives whether a session ended up
                // authenticated.
                _initCoordinator?.NotifySessionRestoreCompleted();
                IsSessionRestoringNow = false;
                _settingsService?.DeleteUserDataFolder(IsAuthenticated);
            }
        }
        /// <summary>
        /// Cancelling the token only ends the external ticket polling loop; a password request
        /// already sent is not given the token and runs to its end.
        /// </summary>
        public void CancelAuth()
        {
            Logger.Log(string.Format(AuthLogFormat, $"Отмена авторизации"));
            AuthState = AuthenticationState.None;
            _cancellation?.Cancel();
            StopHttpServer();
            ActualPowCount = 0;
        }
        /// <summary>
        /// Shutdown path: disposes the main client and closes the listener; the handler stays until
        /// the next Reset.
        /// </summary>
        public void Close()
        {
            _httpClient?.Dispose();
            _httpClient = null!;
            StopHttpServer();
            _httpServer = null;
        }
        /// <summary>
        /// Disposes the old source and makes a new one, so a cancel issued later reaches only the
        /// new source.
        /// </summary>
        private void ResetCancellationToken()
        {
            _cancellation?.Dispose();
            _cancellation = new CancellationTokenSource();
        }
        /// <summary>
        /// Builds a fresh cookie-enabled handler and a client over it with disposeHandler false,
        /// which is why the old handler is disposed separately first. Relative request URLs in this
        /// class resolve against the BaseAddress set here.
        /// </summary>
        private void Reset()
        {
            _httpClientHandler?.Dispose();
            _httpClientHandler = new HttpClientHandler { UseCookies = true };
            _httpClient?.Dispose();
            _httpClient = new HttpClient(_httpClientHandler, false)
            {
                BaseAddress = new Uri(_baseUrl)
            };

            _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(UserAgent);
            ResetCancellationToken();
        }
        /// <summary>
        /// Asks the service for a game ticket. The CSRF cookie is put in the container and also
        /// sent as a raw Cookie header together with the matching X-CSRFToken header and a Referer.
        /// A 201 reply leads through ProcessSuccessResponse into ProcessGameTicket; network and
        /// other errors set state None and return null.
        /// </summary>
        private async Task<UserSession?> AuthExternalAsync(ExternalServiceType externalServiceType)
        {
            try
            {
                // Checked against the container's cookies so repeated external logins do not add
                // it again; after Reset empties the container it is added afresh.
                if (!httpHandlerCookies.Contains(csrfTokenCookie))
                {
                    _httpClientHandler.CookieContainer.Add(csrfTokenCookie);
                }

                // Disposing this temporary client leaves the shared handler and its cookies in
                // place because disposeHandler is false; it has no default headers, so the
                // User-Agent is added on the request.
                using var externalAuthHttpClient = new HttpClient(_httpClientHandler, false);
                using var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl + _externalTicketIssueEndpoint);
                request.Headers.Add("User-Agent", UserAgent);
                request.Headers.Add("X-CSRFToken", "api");
                request.Headers.Add("Referer", _baseUrl + _externalTicketIssueEndpoint);
                request.Headers.Add("Cookie",  "wgni_csrftoken=api");
                // The form body is built by hand: game is a fixed identifier and only the key is
                // escaped.
                var parameters = new List<string>
                {
                    "game=" + _gameIdentifier,
                    "token_secret=" + Uri.EscapeDataString(_externalTokenSecret)
                };
                request.Content = new StringContent(string.Join("&", parameters));
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/x-www-form-urlencoded");
                
                var response = await externalAuthHttpClient.SendAsync(request);

                if (!response.IsSuccessStatusCode)
                {
                    return await ProcessErrorResponse(response);
                }

                var result = await ProcessSuccessResponse(response, UserEmail);
                return result;
            }
            catch (HttpRequestException ex)
            {
                Logger.Log(string.Format(AuthLogFormat, "Ошибка сети при аутентификации"), ex);
                AuthState = AuthenticationState.None;
                return null;
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format(AuthLogFormat, "Неизвестная ошибка при аутентификации"), ex);
                AuthState = AuthenticationState.None;
                return null;
            }
        }
        /// <summary>
        /// Sends the password grant with the stored credentials. FillChallenge may add a challenge
        /// answer, header and query; a two-factor code adds both otp_code and the stored
        /// TwofactorToken. Non-success replies go to ProcessErrorResponse, which can loop back here
        /// through GetNewPow.
        /// </summary>
        private async Task<UserSession?> AuthenticateAsync(string challengeCode, ChallengeType challengeType, string twoFactorCode)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl + _tokenEndpoint);
            try
            {
                var parameters = new Dictionary<string, string>
                {
                    ["grant_type"] = "urn:wargaming:params:oauth:grant-type:basic",
                    ["client_id"] = _clientId,
                    ["client_secret"] = _clientSecret,
                    ["username"] = UserEmail,
                    ["password"] = UserPassword,
                    ["scope"] = "openid account.credentials.oauth_refresh_token.create"
                };
                // Must run before the content is built, because it adds entries to parameters and
                // may replace the request URI.
                await FillChallenge(request, parameters, challengeCode, challengeType);
                if (!string.IsNullOrEmpty(twoFactorCode))
                {
                    parameters.Add("twofactor_token", TwofactorToken);
                    parameters.Add("otp_code", twoFactorCode);
                }
                using var content = new FormUrlEncodedContent(parameters);
                request.Content = content;
                var response = await _httpClient!.SendAsync(request);

                if (!response.IsSuccessStatusCode)
                {
                    return await ProcessErrorResponse(response);
                }

                var result = await ProcessSuccessResponse(response, UserEmail);
                return result;
            }
            catch (HttpRequestException ex)
            {
                Logger.Log(string.Format(AuthLogFormat, $"Ошибка сети при аутентификации"), ex);
                AuthState = AuthenticationState.None;
                return null;
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format(AuthLogFormat, "Неизвестная ошибка при аутентификации"), ex);
                AuthState = AuthenticationState.None;
                return null;
            }
        }
        /// <summary>
        /// The challenge header lives in DefaultRequestHeaders, so it is removed first to drop one
        /// from a previous attempt; once added, it is sent with every later request of this client
        /// until the next call here. With type None, or with a type but an empty code, nothing is
        /// added. Otherwise the answer goes in a field named captcha or pow and the URI gains the
        /// matching query, e.g. Pow gives type=pow.
        /// </summary>
        private async Task FillChallenge(HttpRequestMessage request, Dictionary<string, string> parameters, string challengeCode, ChallengeType challengeType)
        {
            _httpClient!.DefaultRequestHeaders.Remove(_challengeHeaderName);
            if (challengeType == ChallengeType.None)
            {
                return;
            }
            if (!string.IsNullOrEmpty(challengeCode))
            {
                _httpClient.DefaultRequestHeaders.Add(_challengeHeaderName, ChallengeKey);
                var challengeParam = challengeType == ChallengeType.Captcha ? "captcha" : "pow";
                parameters.Add(challengeParam, challengeCode);

                // Replaces the request URI with the same endpoint plus the type query;
                // FormUrlEncodedContent only encodes that single pair.
                var uri = new UriBuilder(_baseUrl + _tokenEndpoint)
                {
                    Query = await new FormUrlEncodedContent(
                    [
                        new KeyValuePair<string, string>("type", challengeParam)
                    ]).ReadAsStringAsync()
                };
                request.RequestUri = uri.Uri;
            }
        }
        /// <summary>
        /// Handles a 202 reply by following its Location header. A 200 from that URL is parsed into
        /// a session, another 202 starts polling, other success codes fail, and a non-success code
        /// is handed to ProcessErrorResponse whose result is dropped, so challenge or two-factor
        /// prompts still set AuthState while this returns null. Exceptions set Failed.
        /// </summary>
        private async Task<UserSession?> ContinueAuthenticateByLocationAsync(HttpResponseMessage response, string username)
        {
            try
            {
                string? location;
                if (response.Headers.TryGetValues("Location", out var locations))
                {
                    location = locations.FirstOrDefault();
                }
                else
                {
                    return null;
                }
                // A relative Location resolves against the client's BaseAddress.
                var tokenResponse = await _httpClient!.GetAsync(location);
                if (tokenResponse.IsSuccessStatusCode)
                {
                    switch (tokenResponse.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            Logger.Log(string.Format(AuthLogFormat, $"Успешно получены данные пользователя. StatusCode - {tokenResponse.StatusCode}"));
                            return await GetUserSessionAsync(tokenResponse, username);
                        
                        case HttpStatusCode.Accepted:
                            Logger.DebugLog(string.Format(AuthLogFormat, $"Токен по адресу {location} вернул {tokenResponse.StatusCode}. Начинаем периодический опрос по адресу."));
                            var delay = 1000;
                            var waitedTime = 0;
                            // Starts from the original 202, so the loop condition holds on entry,
                            // the loop runs at least once, and waitResponse is assigned before it
                            // is read after the loop.
                            var responseStatusCode = response.StatusCode;
                            HttpResponseMessage? waitResponse = null;
                            // Polls once a second; a 200 or a non-success reply stops early,
                            // otherwise after 20 polls waitedTime reaches 20000 and the loop ends.
                            // Example: replies 202, 202, 200 stop after three polls and about
                            // three seconds.
                            while (waitedTime < _responseUserDataMaxTimeToWait && responseStatusCode != HttpStatusCode.OK)
                            {
                                await Task.Delay(delay);
                                waitedTime += delay;
                                waitResponse = await _httpClient!.GetAsync(location);
                                responseStatusCode = waitResponse.StatusCode;
                                if (!waitResponse.IsSuccessStatusCode)
                                {
                                    break;
                                }
                                Logger.DebugLog(string.Format(AuthLogFormat, $"Циклический опрос вернул {responseStatusCode} (прошло {waitedTime} секунд)"));
                            }
                            // Order of checks: a failing reply goes to ProcessErrorResponse, a 200
                            // becomes the session, and anything else means the waiting time ran
                            // out.
                            if (!waitResponse!.IsSuccessStatusCode)
                            {
                                Logger.Log(string.Format(AuthLogFormat, $"Циклический запрос получил в ответ некоррекность запроса. StatusCode - {waitResponse!.StatusCode}"));
                                return await ProcessErrorResponse(waitResponse!);
                            }
                            else if (responseStatusCode == HttpStatusCode.OK)
                            {
                                Logger.Log(string.Format(AuthLogFormat, $"Успешно получены данные пользователя. StatusCode - {waitResponse.StatusCode}"));
                                return await GetUserSessionAsync(waitResponse, username);
                            }
                            else
                            {
                                _ = await waitResponse.Content.ReadAsStringAsync();
                                AuthState = AuthenticationState.Failed;
                                Logger.Log(string.Format(AuthLogFormat, $"Превышено время ожидания опроса токена по адресу. StatusCode - {waitResponse.StatusCode}"));
                                return null;
                            }
                        // Other 2xx codes from the Location URL set Failed, break out of the
                        // switch and end with null.
                        default:
                            _ = await tokenResponse.Content.ReadAsStringAsync();
                            AuthState = AuthenticationState.Failed;
                            Logger.Log(string.Format(AuthLogFormat, $"Ошибка при получении данных пользователя. StatusCode - {tokenResponse.StatusCode}"));
                            break;
                    }
                }
                else
                {
                    // An empty error body is treated as a plain failure; a non-empty one may carry
                    // a challenge or two-factor prompt for ProcessErrorResponse.
                    var challengeResponseContent = await tokenResponse.Content.ReadAsStringAsync();
                    if (string.IsNullOrEmpty(challengeResponseContent))
                    {
                        AuthState = AuthenticationState.Failed;
                        Logger.Log(string.Format(AuthLogFormat, $"Ошибка при получении данных пользователя. tokenResponse StatusCode - {tokenResponse.StatusCode}"));
                        return null;
                    }
                    await ProcessErrorResponse(tokenResponse);
                    return null;
                }
                return null;
            }
            catch (HttpRequestException ex)
            {
                Logger.Log(string.Format(AuthLogFormat, "Exception сети при получении данных пользователя"), ex);
                AuthState = AuthenticationState.Failed;
                return null;
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format(AuthLogFormat, "Exception при получении данных пользователя"), ex);
                AuthState = AuthenticationState.Failed;
                return null;
            }
        }
        /// <summary>
        /// Wraps ProcessGameTicket so network and parse errors end as Failed with the external log
        /// prefix.
        /// </summary>
        private async Task<UserSession?> ContinueAuthenticateByGameTicketAsync(HttpResponseMessage response)
        {
            try
            {
                var result = await ProcessGameTicket(response);
                return result;
            }
            catch (HttpRequestException ex)
            {
                Logger.Log(string.Format(AuthExternalLogFormat, "Ошибка сети при аутентификации"), ex);
                AuthState = AuthenticationState.Failed;
                return null;
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format(AuthExternalLogFormat, "Ошибка при аутентификации"), ex);
                AuthState = AuthenticationState.Failed;
                return null;
            }
        }
        /// <summary>
        /// Builds a session from a token reply. Missing fields become empty strings, and a missing
        /// expires_in makes ExpiresAt the current time, which the setter turns into a timer firing
        /// at once. Identity comes from the id_token through DecodeUserInfo. Cookies in the shared
        /// container are copied into two maps by domain substring; a cookie under neither domain is
        /// not kept, and a later cookie with the same name overwrites an earlier one.
        /// </summary>
        private async Task<UserSession?> GetUserSessionAsync(HttpResponseMessage tokenResponse, string username)
        {
            var responseContent = await tokenResponse.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(responseContent))
            {
                return null;
            }

            // A body that is not JSON throws here; every caller catches it and sets a failure
            // state.
            var json = JObject.Parse(responseContent);

            var session = new UserSession
            {
                AccessToken = json["access_token"]?.ToString() ?? string.Empty,
                RefreshToken = json["refresh_token"]?.ToString() ?? string.Empty,
                IdToken = json["id_token"]?.ToString() ?? string.Empty,
                ExpiresAt = DateTime.UtcNow.AddSeconds(json["expires_in"]?.Value<int>() ?? 0),
                TalritraCookies = new Dictionary<string, string>(),
                TankiCookies = new Dictionary<string, string>()
            };
            
            await DecodeUserInfo(session);
            var cookies = _httpClientHandler?.CookieContainer?.GetAllCookies();
            if (cookies != null)
            {
                foreach (Cookie cookie in cookies)
                {
                    if (cookie.Domain.Contains("talritra.ru"))
                    {
                        session.TalritraCookies[cookie.Name] = cookie.Value;
                        DebugLogger.Log($"[GET_SESSION] Talritra cookie: {cookie.Name}");
                    }
                    if (cookie.Domain.Contains("tanki.su"))
                    {
                        session.TankiCookies[cookie.Name] = cookie.Value;
                        DebugLogger.Log($"[GET_SESSION] Tanki cookie: {cookie.Name}");
                    }
                }
            }
            DebugLogger.Log($"[GET_SESSION] Итог: TalritraCookies={session.TalritraCookies.Count}, TankiCookies={session.TankiCookies.Count}");
            return session;
        }
        /// <summary>
        /// Routes success codes: 200 carries tokens, 201 carries a game ticket for the external
        /// flow, 202 points to a Location to poll. Any other 2xx, e.g. 204, is logged and sets
        /// state None rather than Failed.
        /// </summary>
        private async Task<UserSession?> ProcessSuccessResponse(HttpResponseMessage response, string? username)
        {
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    return await GetUserSessionAsync(response, username);
                case HttpStatusCode.Created:
                    return await ContinueAuthenticateByGameTicketAsync(response);
                case HttpStatusCode.Accepted:
                    return await ContinueAuthenticateByLocationAsync(response, username);
            }

            Logger.Log(string.Format(AuthLogFormat, $"Ошибка при аутентификации. StatusCode - {response.StatusCode}"));
            AuthState = AuthenticationState.None;
            return null;
        }
        /// <summary>
        /// Maps an error reply to the next step. 403 fails without reading the body; an empty body
        /// returns null and leaves AuthState as it was. Otherwise the error and error_description
        /// fields decide, with the description strings matched exactly, case included. Parsing
        /// errors set Failed.
        /// </summary>
        private async Task<UserSession?> ProcessErrorResponse(HttpResponseMessage response)
        {
            Logger.Log(string.Format(AuthLogFormat, $"Начата проверка ошибки запроса"));
            try
            {
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    AuthState = AuthenticationState.Failed;
                    Logger.Log(string.Format(AuthLogFormat, $"Доступ запрещен. tokenResponse StatusCode - {response.StatusCode}"));
                    return null;
                }
                var challengeResponseContent = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(challengeResponseContent))
                {
                    return null;
                }
                var jsonChallenge = JObject.Parse(challengeResponseContent);
                var error = jsonChallenge["error"]?.ToString() ?? string.Empty;
                var errorDescription = jsonChallenge["error_description"]?.ToString() ?? string.Empty;
                Logger.Log(string.Format(AuthLogFormat, $"Получена следующая ошибка запроса: error - '{error}'; errorDescription - '{errorDescription}'"));
                switch (error)
                {
                    // State PowSolving is set before GetNewPow so that a rejected answer in the
                    // nested login reply is recognised below as a proof-of-work failure.
                    case "challenge_required":
                        AuthState = AuthenticationState.PowSolving;
                        return await GetNewPow();

                    // When no proof-of-work is under way the rejected answer was a captcha, so the
                    // switch breaks and the code after it fetches a new captcha marked as an
                    // error. Example: a wrong captcha text sent through the public
                    // AuthenticateAsync arrives here with state InProgress and ends as
                    // IncorrectCaptcha.
                    case "challenge_invalid":
                    case "challenge_not_found":
                        if (AuthState == AuthenticationState.PowSolving)
                        {
                            return await GetNewPow(hasError: true);
                        }
                        break;
                    case "invalid_request":
                    case "invalid_grant":

                        switch (errorDescription)
                        {
                            case "twofactor_required":
                                // Passed false, so the state becomes TwoFactorCodeNeeded; a wrong
                                // code arrives instead as one of the two-factor descriptions
                                // below.
                                await ProcessTwoFactor(response, false);
                                return null;

                            case "Invalid username, password parameters values.":
                            case "Invalid {username|password} parameter value.":
                            case "Request is missing {username|password} parameter.":
                            case "Invalid password parameter value.":
                            case "account_not_found":
                                AuthState = AuthenticationState.IncorrectLoginPassword;
                                return null;

                            case "twofactor_invalid":
                            case "Unsupported twofactor type.":
                            case "otp_code and backup_code parameters must not be passed together.":
                            case "Invalid {otp_code|backup_code} parameter value.":
                            case "Invalid twofactor token.":
                                AuthState = AuthenticationState.IncorrectTwoFactorCode;
                                return null;

                            case "account_banned":
                                AuthState = AuthenticationState.AccountBanned;
                                return null;

                            case "account_not_activated":
                                AuthState = AuthenticationState.AccountNotActivated;
                                return null;

                            case "account_login_temporary_locked":
                                AuthState = AuthenticationState.AccountLoginTemporaryLocked;
                                return null;

                            default:
                                AuthState = AuthenticationState.Failed;
                                return null;
                        }
                    default:
                        AuthState = AuthenticationState.Failed;
                        return null;
                }
                // Reached only through the break in the challenge_invalid case; every other case
                // returns before this line.
                await GetNewCaptcha(hasError: true);
                return null;
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format(AuthLogFormat, $"Exception при проверке ошибки запроса"), ex);
                AuthState = AuthenticationState.Failed;
                return null;
            }
        }
        /// <summary>
        /// Requests a captcha on the challenge endpoint with type=captcha. A success reply goes to
        /// ProcessCaptcha with the same error flag; a failure sets Failed. It returns nothing, so
        /// the login attempt that led here ends with null and the UI resumes once the user answers
        /// the captcha.
        /// </summary>
        private async Task GetNewCaptcha(bool hasError = false)
        {
            if (!hasError)
            {
                Logger.Log(string.Format(AuthLogFormat, $"Запрос на выполнение challenge. Формируем запрос на captcha"));
            }
            else
            {
                Logger.Log(string.Format(AuthLogFormat, $"Прошлое решение captcha вернуло ошибку. Формируем запрос на captcha"));
            }
            
            var uri = new UriBuilder(_baseUrl + _challengeEndpoint)
            {
                Query = await new FormUrlEncodedContent(
                [
                    new KeyValuePair<string, string>("type", "captcha")
                ]).ReadAsStringAsync()
            };
            var url = uri.ToString();
            var response = await _httpClient!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                Logger.Log(string.Format(ChallengeLogFormat, $"Получена новая Captcha. StatusCode - {response.StatusCode}"));
                await ProcessCaptcha(response, hasError);
            }
            else
            {
                AuthState = AuthenticationState.Failed;
                Logger.Log(string.Format(ChallengeLogFormat, $"Ошибка получении новой Captcha. StatusCode - {response.StatusCode}"));
            }
        }
        /// <summary>
        /// Allows at most MaxPowCount automatic attempts. Trace with the limit of 1: the first
        /// challenge_required finds the count 0, raises it to 1, solves and resends the login; if
        /// that reply asks again or rejects the answer, the count is 1, so it resets to 0, sets
        /// CaptchaNeeded and fetches a captcha instead.
        /// </summary>
        private async Task<UserSession?> GetNewPow(bool hasError = false)
        {
            if (!hasError)
            {
                Logger.Log(string.Format(AuthLogFormat, $"Запрос на выполнение challenge. Формируем запрос на pow"));
            }
            else
            {
                Logger.Log(string.Format(AuthLogFormat, $"Прошлое решение pow вернуло ошибку. Формируем новый запрос на pow"));
            }

            if (ActualPowCount >= MaxPowCount)
            {
                ActualPowCount = 0;
                AuthState = AuthenticationState.CaptchaNeeded;
                Logger.Log(string.Format(ChallengeLogFormat, $"Превышение количества запросов на pow."));
                await GetNewCaptcha();
                return null;
            }
            ActualPowCount++;
            
            var uri = new UriBuilder(_baseUrl + _challengeEndpoint)
            {
                Query = await new FormUrlEncodedContent(
                [
                    new KeyValuePair<string, string>("type", "pow")
                ]).ReadAsStringAsync()
            };
            var url = uri.ToString();
            var response = await _httpClient!.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                Logger.Log(string.Format(ChallengeLogFormat, $"Получен запрос на получение pow. StatusCode - {response.StatusCode}"));
                var result = await ProcessPow(response);
                // Stored so a later public AuthenticateAsync call that passes no new challenge
                // resends this answer.
                ChallengeCode = result;
                ChallengeType = ChallengeType.Pow;
                // twoFactorCode is null here, so a proof-of-work resend never carries a two-factor
                // code.
                return await AuthenticateAsync(ChallengeCode, ChallengeType, null);
            }
            else
            {
                AuthState = AuthenticationState.Failed;
                Logger.Log(string.Format(ChallengeLogFormat, $"Ошибка при получении запроса на pow. StatusCode - {response.StatusCode}"));
                return null;
            }
        }
        /// <summary>
        /// Keeps the previous TwofactorToken when the reply has none or an empty one, then sets the
        /// state from hasError. An empty body returns before the state changes.
        /// </summary>
        private async Task ProcessTwoFactor(HttpResponseMessage response, bool hasError)
        {
            var content = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(content))
            {
                return;
            }
            string? twofactorToken = null;
            var json = JObject.Parse(content);
            twofactorToken = json["twofactor_token"]?.ToString() ?? string.Empty;
            if (!string.IsNullOrEmpty(twofactorToken))
            {
                TwofactorToken = twofactorToken;
            }
            AuthState = hasError ? AuthenticationState.IncorrectTwoFactorCode : AuthenticationState.TwoFactorCodeNeeded;
        }
        /// <summary>
        /// Stores the captcha path and the challenge key from the reply, sets the state, then
        /// raises OnCaptchaReceived with the path made absolute by prefixing the fixed site root. A
        /// reply without a captcha object throws while indexing.
        /// </summary>
        private async Task ProcessCaptcha(HttpResponseMessage challengeResponse, bool hasError)
        {
            var content = await challengeResponse.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(content))
            {
                return;
            }
            string? captchaUrl = null;
            var json = JObject.Parse(content);
            captchaUrl = json["captcha"]["url"]?.ToString() ?? string.Empty;
            CaptchaUrl = captchaUrl;
            UpdateChallengeKey(challengeResponse);
            AuthState = hasError ? AuthenticationState.IncorrectCaptcha : AuthenticationState.CaptchaNeeded;

            OnCaptchaReceived?.Invoke(this, "https://talritra.ru" + CaptchaUrl);
        }
        /// <summary>
        /// UpdateChallengeKey runs before the dictionary is built because ChallengeKey is both the
        /// key handed to the solver and the key used to read its result. Missing numeric fields
        /// default to 0 for the timestamp and -1 for complexity and version; the algorithm name is
        /// fixed. The solver's answer for that key, as a string, becomes the challenge code.
        /// </summary>
        private async Task<string?> ProcessPow(HttpResponseMessage challengeResponse)
        {
            var content = await challengeResponse.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(content))
            {
                // A null result becomes ChallengeCode in GetNewPow, and FillChallenge then adds no
                // answer, so the login is resent without one.
                return null;
            }

            UpdateChallengeKey(challengeResponse);
            
            var json = JObject.Parse(content);
            var pow = json["pow"];
            var timestamp = pow["timestamp"]?.Value<long>() ?? 0;
            var complexity = pow["complexity"]?.Value<int>() ?? -1;
            var randomString = pow["random_string"]?.ToString() ?? string.Empty;
            var algorithm = pow["algorithm"];
            var version = algorithm["version"]?.Value<int>() ?? -1;
            var resource = algorithm["resourse"]?.ToString() ?? string.Empty;
            var extension = algorithm["extension"]?.ToString() ?? string.Empty;
            var powChallenges = new Dictionary<string, PowChallenge>
            {
                [ChallengeKey!] = new PowChallenge()
                {
                    Version = version, Complexity = complexity, Timestamp = timestamp, Resource = resource, Extension = extension, RandomString = randomString, Algorithm = "sha3"
                }
            };
            var solveResult = await _powSolver.SolveAsync(powChallenges);
            return solveResult.Results[ChallengeKey!].ToString();
        }
        /// <summary>
        /// Handles the 201 reply of the ticket issue request: stores the ticket and its absolute
        /// expiry, starts the local listener, builds the sign-in URL, opens it and polls until the
        /// ticket is consumed. If no URL can be built, null is returned right away.
        /// </summary>
        private async Task<UserSession?> ProcessGameTicket(HttpResponseMessage response)
        {
            var content = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
            var json = JObject.Parse(content);
            var root = json.Root;
            var gameTicket = root["game_ticket"]?.ToString() ?? string.Empty;
            // expires_in is relative seconds and is turned into an absolute UTC time; when it is
            // missing, the expiry is the current time.
            var expiresIn = DateTime.UtcNow.AddSeconds(root["expires_in"]?.Value<int>() ?? 0);
            ExternalGameTicket = gameTicket;
            ExternalExpiresIn = expiresIn;
            // Started before the sign-in URL that names its port is opened.
            StartHttpServer();
            var url = await FillExternalUrl();
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            OpenUrlByInternalWeb(url);
            // Polling starts right after the URL is handed off; it does not wait for the browser.
            var authDataResult = await StartPollGameTicket();
            return authDataResult;
        }
        /// <summary>
        /// Closes any previous listener first, since two listeners cannot register the same prefix.
        /// Start failures are only logged, and the flow goes on.
        /// </summary>
        private void StartHttpServer()
        {
            try
            {
                if (_httpServer != null)
                {
                    _httpServer.Close();
                }
                _httpServer = new HttpListener();
                _httpServer.Prefixes.Add(_localServerUrl);
                _httpServer.Start();
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format(AuthExternalLogFormat, $"Неизвестная ошибка при запуске сервера"), ex);
            }
        }
        private void StopHttpServer()
        {
            try
            {
                _httpServer?.Close();
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format(AuthExternalLogFormat, $"Неизвестная ошибка при остановке сервера"), ex);
            }
        }
        /// <summary>
        /// Posts the ticket to the consume endpoint. A 200 leads to the token exchange; a 202
        /// starts polling once a second until the ticket's expiry passes, a 200 arrives, or
        /// CancelAuth cancels. A new request is built for each try because HttpClient refuses to
        /// send the same HttpRequestMessage twice. Unlike the Location polling, a non-success reply
        /// does not stop the loop early. Exceptions are caught by
        /// ContinueAuthenticateByGameTicketAsync.
        /// </summary>
        private async Task<UserSession?> StartPollGameTicket()
        {
            HttpRequestMessage? request = null;
            try
            {
                using var externalAuthHttpClient = new HttpClient(_httpClientHandler, false);
                request = CreateRequestForExternalTicket(_baseUrl + _externalTicketConsumeEndpoint);
                var response = await externalAuthHttpClient.SendAsync(request);
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        Logger.Log(string.Format(AuthExternalLogFormat, $"Успешно получены данные о ticket. response StatusCode - {response.StatusCode}"));
                        return await GetAuthDataAsync(response);

                    case HttpStatusCode.Accepted:
                        Logger.DebugLog(string.Format(AuthLogFormat, $"Запрос по {_externalTicketConsumeEndpoint} вернул {response.StatusCode}. Начинаем периодический опрос по адресу."));
                        var delay = 1000;
                        var responseStatus = response.StatusCode;
                        HttpResponseMessage? waitResponse = null;
                        while (DateTime.UtcNow <= ExternalExpiresIn && responseStatus != HttpStatusCode.OK && !_cancellation.IsCancellationRequested)
                        {
                            await Task.Delay(delay);
                            request = CreateRequestForExternalTicket(_baseUrl + _externalTicketConsumeEndpoint);
                            waitResponse = await externalAuthHttpClient.SendAsync(request);
                            responseStatus = waitResponse.StatusCode;
                            Logger.DebugLog(string.Format(AuthLogFormat, $"[{DateTime.UtcNow}] Циклический опрос вернул {responseStatus}"));
                        }
                        // Cancellation is checked first, so a cancel wins over a ticket that
                        // arrived in the same round and leaves state None.
                        if (_cancellation.IsCancellationRequested)
                        {
                            AuthState = AuthenticationState.None;
                            return null;
                        }
                        else if (responseStatus == HttpStatusCode.OK)
                        {
                            Logger.Log(string.Format(AuthLogFormat, $"Успешно получены данные о ticket. waitResponse StatusCode - {waitResponse.StatusCode}"));
                            return await GetAuthDataAsync(waitResponse);
                        }
                        var waitResponseContent = await waitResponse!.Content.ReadAsStringAsync();
                        AuthState = AuthenticationState.Failed;
                        Logger.Log(string.Format(AuthLogFormat, $"Превышено время ожидания данных пользователя. waitResponse StatusCode - {waitResponse!.StatusCode}"));
                        Logger.DebugLog(string.Format(AuthLogFormat, "Response json:" + waitResponseContent));
                        return null;
                    default:
                        var responseContent = await response.Content.ReadAsStringAsync();
                        AuthState = AuthenticationState.Failed;
                        Logger.Log(string.Format(AuthLogFormat, $"Ошибка при получении данных пользователя. tokenResponse StatusCode - {response.StatusCode}"));
                        Logger.DebugLog(string.Format(AuthLogFormat, "Response json:" + responseContent));
                        break;
                }
                return null;
            }
            finally
            {
                request?.Dispose();
            }
        }
        /// <summary>
        /// Reads the account id, encrypted token and method from the consume reply and decrypts the
        /// token with this instance's key. The listener is closed once the ticket is consumed,
        /// before the token exchange.
        /// </summary>
        private async Task<UserSession?> GetAuthDataAsync(HttpResponseMessage response)
        {
            var content = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
            var json = JObject.Parse(content);
            var root = json.Root;

            AuthData authData = new()
            {
                AccountID = root["account_id"]?.Value<int>() ?? -1,
                TokenEncrypted = root["token_encrypted"]?.ToString() ?? string.Empty,
                AuthMethod = root["authentication_method"]?.ToString() ?? string.Empty
            };
            authData.TokenDecrypted = EncryptionHelper.DecryptSpaToken(authData.TokenEncrypted, _externalTokenSecret);
            StopHttpServer();
            return await AuthenticateBySpaTokenAsync(authData);
        }
        /// <summary>
        /// Exchanges the decrypted token and account id for OAuth tokens with a second grant type
        /// on the token endpoint, then reuses the success and error routing of password login; the
        /// username argument is null because the name comes from the id_token.
        /// </summary>
        private async Task<UserSession?> AuthenticateBySpaTokenAsync(AuthData authData)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl + _tokenEndpoint);
            try
            {
                var parameters = new Dictionary<string, string>
                {
                    ["grant_type"] = "urn:wargaming:params:oauth:grant-type:token1",
                    ["client_id"] = _clientId,
                    ["client_secret"] = _clientSecret,
                    ["token"] = Uri.EscapeDataString(authData.TokenDecrypted),
                    ["account_id"] = authData.AccountID.ToString(),
                    ["scope"] = "openid account.credentials.oauth_refresh_token.create"
                };

                using var content = new FormUrlEncodedContent(parameters);
                request.Content = content;
                _httpClient.GenerateCurlInString(request);

                var response = await _httpClient!.SendAsync(request);

                if (!response.IsSuccessStatusCode)
                {
                    return await ProcessErrorResponse(response);
                }

                var result = await ProcessSuccessResponse(response, null);
                return result;
            }
            catch (HttpRequestException ex)
            {
                Logger.Log(string.Format(AuthLogFormat, $"Ошибка сети при аутентификации"), ex);
                AuthState = AuthenticationState.Failed;
                return null;
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format(AuthLogFormat, "Неизвестная ошибка при аутентификации"), ex);
                AuthState = AuthenticationState.Failed;
                return null;
            }
        }
        /// <summary>
        /// Builds one consume request with the same CSRF header, cookie and Referer as the issue
        /// request; the Referer names the issue endpoint here too. Only the key is escaped, and the
        /// ticket is appended as received.
        /// </summary>
        private HttpRequestMessage CreateRequestForExternalTicket(string requestUri)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Headers =
                {
                    { "User-Agent", UserAgent },
                    { "X-CSRFToken", "api" },
                    { "Cookie",  "wgni_csrftoken=api" },
                    { "Referer", _baseUrl + _externalTicketIssueEndpoint }
                }
            };
            var parameters = new List<string>
            {
                "game_ticket=" + ExternalGameTicket,
                "token_secret=" + Uri.EscapeDataString(_externalTokenSecret)
            };
            request.Content = new StringContent(string.Join("&", parameters));
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/x-www-form-urlencoded");
            return request;
        }
        /// <summary>
        /// Maps ExternalType to a sign-in page and provider value: three providers use the game
        /// sign-in page with their own external value, and the phone and account types use the
        /// phone page. Any other type sets Failed and returns null. Example: Yandex gives the query
        /// game, game_port, game_ticket, external=yandex and remember=1.
        /// </summary>
        private async Task<string?> FillExternalUrl()
        {
            string url = _baseUrl + _signInEndpoint;

            string? externalRequest;
            switch (ExternalType)
            {
                case ExternalServiceType.Vkontakte:
                    externalRequest = "vkontakte";
                    break;
                case ExternalServiceType.Yandex:
                    externalRequest = "yandex";
                    break;
                case ExternalServiceType.Sber:
                    externalRequest = "sber_id";
                    break;
                case ExternalServiceType.PhoneNumber:
                case ExternalServiceType.TalritraAccount:
                    url = _baseUrl + _signInPhoneEndpoint;
                    externalRequest = "phone";
                    break;
                default:
                    AuthState = AuthenticationState.Failed;
                    return null;
            }

            var uri = new UriBuilder(url);
            var parameters = new Dictionary<string, string>
            {
                { "game", _gameIdentifier },
                { "game_port", _httpServerPort },
                { "game_ticket", ExternalGameTicket! },
                { "external", externalRequest },
                { "remember", "1" }
            };

            // The phone and Talritra account flows use remember=0 and send no external parameter;
            // game_port stays the port the listener runs on.
            if (ExternalType == ExternalServiceType.PhoneNumber || ExternalType == ExternalServiceType.TalritraAccount)
            {
                parameters["remember"] = "0";
                parameters.Remove("external");
            }
            // FormUrlEncodedContent escapes each value, so the ticket and port need no separate
            // escaping.
            uri.Query = await new FormUrlEncodedContent(parameters).ReadAsStringAsync();
            return uri.ToString();
        }
        /// <summary>
        /// Called by ProcessCaptcha and ProcessPow so that ChallengeKey matches the challenge just
        /// received.
        /// </summary>
        private void UpdateChallengeKey(HttpResponseMessage challengeResponse)
        {
            string? challengeKey = null;
            // The key comes back under the same header name it is sent with. If it is missing,
            // ChallengeKey is set to null.
            if (challengeResponse.Headers.TryGetValues(_challengeHeaderName, out var values))
            {
                challengeKey = values.FirstOrDefault();
            }
            ChallengeKey = challengeKey;
        }
        /// <summary>
        /// Used by RefreshUserSession during restore. Unlike RefreshTokenWithErrorTypeAsync it sets
        /// no own timeout and reduces every failure, JSON errors included, to null; it sets
        /// Username to an empty string, which the caller overwrites.
        /// </summary>
        private async Task<UserSession?> RefreshTokenAsync(string refreshToken)
        {
            if (string.IsNullOrEmpty(refreshToken))
            {
                Logger.Log(string.Format(RefreshLogFormat, "RefreshToken пуст"));
                return null;
            }

            DebugLogger.Log(string.Format(RefreshLogFormat, "Запрос на обновление, refreshToken=***"));
            var parameters = new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["client_id"] = _clientId,
                ["client_secret"] = _clientSecret,
                ["refresh_token"] = refreshToken!
            };

            try
            {
                using var content = new FormUrlEncodedContent(parameters);
                var response = await _httpClient!.PostAsync(_baseUrl + _tokenEndpoint, content);
                DebugLogger.Log(string.Format(RefreshLogFormat, $"HTTP Status: {response.StatusCode}"));

                if (!response.IsSuccessStatusCode)
                {
                    var challengeResponseContent = await response.Content.ReadAsStringAsync();
                    DebugLogger.Log(string.Format(RefreshLogFormat, $"Ошибка: {challengeResponseContent}"));
                    return null;
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                DebugLogger.Log(string.Format(RefreshLogFormat, $"Успешно, response length={responseContent.Length}"));
                var json = JObject.Parse(responseContent);

                var root = json.Root;
                var session = new UserSession
                {
                    AccessToken = root["access_token"]?.ToString() ?? string.Empty,
                    RefreshToken = root["refresh_token"]?.ToString() ?? refreshToken,
                    IdToken = root["id_token"]?.ToString() ?? string.Empty,
                    Username = string.Empty,
                    ExpiresAt = DateTime.UtcNow.AddSeconds(root["expires_in"]?.Value<int>() ?? 0),
                };
                return session;
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format(SessionLogFormat, $"Ошибка при получении нового refresh_token"), ex);
                return null;
            }
        }
        /// <summary>
        /// Refresh for the timer path, sorting failures so the caller can choose logout or retry.
        /// The request is cancelled after 10 seconds, surfacing as TaskCanceledException and mapped
        /// to Timeout. A non-success reply counts as an invalid refresh token when its body
        /// mentions invalid_grant or refresh_token or the status is 400; other codes, e.g. 503 with
        /// an unrelated body, map to ServerError. A null or empty token returns InvalidRefreshToken
        /// without a request.
        /// </summary>
        private async Task<(UserSession? Session, RefreshErrorType Error)> RefreshTokenWithErrorTypeAsync(string refreshToken)
        {
            if (string.IsNullOrEmpty(refreshToken))
            {
                return (null, RefreshErrorType.InvalidRefreshToken);
            }

            DebugLogger.Log(string.Format(RefreshLogFormat, "Запрос на обновление, refreshToken=***"));

            // Disposed at the end of the method; only the PostAsync call receives its token.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));

            var parameters = new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["client_id"] = _clientId,
                ["client_secret"] = _clientSecret,
                ["refresh_token"] = refreshToken!
            };

            try
            {
                using var content = new FormUrlEncodedContent(parameters);
                var response = await _httpClient!.PostAsync(_baseUrl + _tokenEndpoint, content, cts.Token);
                DebugLogger.Log(string.Format(RefreshLogFormat, $"HTTP Status: {response.StatusCode}"));

                if (!response.IsSuccessStatusCode)
                {
                    var error = await response.Content.ReadAsStringAsync();
                    DebugLogger.Log(string.Format(RefreshLogFormat, $"Ошибка: {error}"));

                    if (error.Contains("invalid_grant") || error.Contains("refresh_token") || response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        return (null, RefreshErrorType.InvalidRefreshToken);
                    }
                    return (null, RefreshErrorType.ServerError);
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var session = ParseRefreshResponse(responseContent, refreshToken);

                if (session == null)
                {
                    return (null, RefreshErrorType.ServerError);
                }

                return (session, RefreshErrorType.Success);
            }
            catch (TaskCanceledException ex)
            {
                Logger.Log(string.Format(RefreshLogFormat, $"Timeout: {ex.Message}"));
                return (null, RefreshErrorType.Timeout);
            }
            catch (HttpRequestException ex)
            {
                Logger.Log(string.Format(RefreshLogFormat, $"Network error: {ex.Message}"));
                return (null, RefreshErrorType.NetworkError);
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format(RefreshLogFormat, $"Unexpected error: {ex.Message}"));
                return (null, RefreshErrorType.ServerError);
            }
        }
        /// <summary>
        /// Keeps the passed refresh token when the reply omits a new one; Username, AccountID and
        /// cookies are left for the caller to fill. Invalid JSON is logged and gives null, which
        /// the caller reports as ServerError.
        /// </summary>
        private UserSession? ParseRefreshResponse(string json, string refreshToken)
        {
            try
            {
                var jsonObj = JObject.Parse(json);
                var root = jsonObj.Root;
                var session = new UserSession
                {
                    AccessToken = root["access_token"]?.ToString() ?? string.Empty,
                    RefreshToken = root["refresh_token"]?.ToString() ?? refreshToken,
                    IdToken = root["id_token"]?.ToString() ?? string.Empty,
                    ExpiresAt = DateTime.UtcNow.AddSeconds(root["expires_in"]?.Value<int>() ?? 0)
                };
                return session;
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format(RefreshLogFormat, $"Parse response to session error: {ex.Message}"));
                return null;
            }
        }
        /// <summary>
        /// Reads identity from the payload, the second dot-separated part, of the id_token.
        /// Base64url becomes Base64 by swapping characters and padding to a multiple of four: a
        /// 22-character part has remainder 2 and gets two '=' to reach 24, a 23-character part gets
        /// one. Remainder 1 gets no padding, so decoding throws. Failures are logged and leave
        /// unset fields as they were; an empty id_token skips decoding.
        /// </summary>
        private async Task DecodeUserInfo(UserSession session)
        {
            try
            {
                if (!string.IsNullOrEmpty(session.IdToken))
                {
                    var parts = session.IdToken.Split('.');
                    if (parts.Length < 2)
                    {
                        throw new ArgumentException("Invalid JWT format.");
                    }
                    var paddedPayloadJson = parts[1].Replace('-', '+').Replace('_', '/');
                    switch (paddedPayloadJson.Length % 4)
                    {
                        case 2: paddedPayloadJson += "=="; break;
                        case 3: paddedPayloadJson += "="; break;
                    }
                    var payloadBytes = Convert.FromBase64String(paddedPayloadJson);
                    var payloadJson = JObject.Parse(Encoding.UTF8.GetString(payloadBytes));
                    var root = payloadJson.Root;
                    session.Username = root["nickname"]?.ToString() ?? string.Empty;
                    session.OAuthClientID = root["aud"]?.ToString() ?? string.Empty;
                    // sub must parse as an integer; a non-numeric value throws here and is logged,
                    // after nickname and aud were already set.
                    session.AccountID = root["sub"]?.Value<int>() ?? -1;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format(AuthLogFormat, $"Ошибка при декодировании JWT"), ex);
            }
        }
        /// <summary>
        /// Used while restoring. On success the identity fields are carried over from the stored
        /// session, the new session is assigned, which rearms the timer, and then it is saved.
        /// </summary>
        private async Task<bool> RefreshUserSession(UserSession session)
        {
            Logger.Log(string.Format(SessionLogFormat, "Обновление сессии по RefreshToken"));
            // RefreshTokenAsync keeps the old refresh token when the response leaves it out, as
            // ParseRefreshResponse, used by the timer path, does.
            var refreshed = await RefreshTokenAsync(session.RefreshToken);
            if (refreshed != null)
            {
                refreshed.Username = session.Username;
                refreshed.IdToken = session.IdToken;
                refreshed.AccountID = session.AccountID;
                refreshed.OAuthClientID = session.OAuthClientID;
                UserSession = refreshed;
                Logger.Log(string.Format(SessionLogFormat, "Сессия обновлена с помощью RefreshToken"));

                await _sessionStorage.SaveSessionAsync(UserSession);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stops and disposes the current timer; the field keeps the disposed object until
        /// StartRefreshTimer replaces it.
        /// </summary>
        private void StopRefreshTimer()
        {
            RefreshTimer?.Stop();
            RefreshTimer?.Dispose();
        }
        /// <summary>
        /// Replaces any running timer with a single-shot one, so at most one pending refresh or
        /// logout exists per instance. refreshUser picks the handler: true refreshes the tokens,
        /// false logs the user out. Example: ExpiresAt 3600 seconds ahead gives a span of 3540
        /// seconds and one event after that.
        /// </summary>
        private void StartRefreshTimer(TimeSpan timeBeforeCheck, bool refreshUser)
        {
            StopRefreshTimer();

            // System.Timers.Timer throws for an interval that is not positive.
            RefreshTimer = new System.Timers.Timer(Math.Max(1, timeBeforeCheck.TotalMilliseconds))
            {
                AutoReset = false
            };

            if (refreshUser)
            {
                RefreshTimer.Elapsed += RefreshUserByTimer;
            }
            else
            {
                RefreshTimer.Elapsed += ExitUserByTimer;
            }
            RefreshTimer.Start();
            DebugLogger.Log(string.Format(RefreshTimerLogFormat, $"Таймер перезапущен, сработает через {(int)timeBeforeCheck.TotalSeconds} секунд"));
        }
        /// <summary>
        /// Copies both cookie maps into new dictionaries, so later changes to one session's maps do
        /// not reach the other. A null or empty source map leaves an empty map on the new session.
        /// The two lookups afterwards only log whether the two named cookies were carried over.
        /// </summary>
        private void CopyCookiesToRefreshedSession(UserSession? oldSession, UserSession? newSession)
        {
            if (oldSession == null)
            {
                DebugLogger.Log(string.Format(CopyCookiesLogFormat, "oldSession is null"));
                return;
            }
            if (newSession == null)
            {
                DebugLogger.Log(string.Format(CopyCookiesLogFormat, "[COPY_COOKIES] newSession is null"));
                return;
            }
            // Копируем TalritraCookies
            if (oldSession.TalritraCookies != null && oldSession.TalritraCookies.Count > 0)
            {
                newSession.TalritraCookies = new Dictionary<string, string>(oldSession.TalritraCookies);
                DebugLogger.Log(string.Format(CopyCookiesLogFormat, $"Скопировано TalritraCookies: {newSession.TalritraCookies.Count} записей"));
            }
            else
            {
                newSession.TalritraCookies = new Dictionary<string, string>();
                DebugLogger.Log(string.Format(CopyCookiesLogFormat, "TalritraCookies пусты или null"));
            }

            // Копируем TankiCookies
            if (oldSession.TankiCookies != null && oldSession.TankiCookies.Count > 0)
            {
                newSession.TankiCookies = new Dictionary<string, string>(oldSession.TankiCookies);
                DebugLogger.Log(string.Format(CopyCookiesLogFormat, $"Скопировано TankiCookies: {newSession.TankiCookies.Count} записей"));
            }
            else
            {
                newSession.TankiCookies = new Dictionary<string, string>();
                DebugLogger.Log(string.Format(CopyCookiesLogFormat, "TankiCookies пусты или null"));
            }

            // Логируем ключевые cookies
            if (newSession.TalritraCookies.TryGetValue("tspaid", out _))
            {
                DebugLogger.Log(string.Format(CopyCookiesLogFormat, "tspaid сохранен"));
            }
            else
            {
                DebugLogger.Log(string.Format(CopyCookiesLogFormat, "tspaid отсутствует в TalritraCookies"));
            }

            if (newSession.TankiCookies.TryGetValue("sessionid", out _))
            {
                DebugLogger.Log(string.Format(CopyCookiesLogFormat, "sessionid сохранен"));
            }
            else
            {
                DebugLogger.Log(string.Format(CopyCookiesLogFormat, "sessionid отсутствует в TankiCookies"));
            }
        }
        /// <summary>
        /// Sets IsSessionRestoringNow so that assigning the refreshed session arms another refresh
        /// timer, not a logout, even if the user was not remembered. Success copies cookies and
        /// identity, saves and raises OnSessionRefreshed. An invalid refresh token logs out; a
        /// timeout, network or server error schedules another try in 30 seconds.
        /// </summary>
        private async void RefreshUserByTimer(object? sender, ElapsedEventArgs e)
        {
            IsSessionRestoringNow = true;
            DebugLogger.Log(string.Format(RefreshTimerLogFormat, "Начало обновления сессии по таймеру"));
            // With no session the token is null, which yields InvalidRefreshToken, and LogoutAsync
            // then returns at once because UserSession is null.
            var (newSession, error) = await RefreshTokenWithErrorTypeAsync(UserSession?.RefreshToken);

            if (newSession != null && error == RefreshErrorType.Success)
            {
                // The refresh response carries only tokens. Cookies and identity from the old
                // session must be copied before the session is replaced, or they are lost, as in
                // RefreshUserSession.
                CopyCookiesToRefreshedSession(UserSession, newSession);
                newSession.Username = UserSession?.Username;
                newSession.IdToken = UserSession?.IdToken;
                newSession.AccountID = UserSession?.AccountID ?? -1;
                newSession.OAuthClientID = UserSession?.OAuthClientID;
                UserSession = newSession;
                await _sessionStorage.SaveSessionAsync(UserSession);
                DebugLogger.Log(string.Format(RefreshTimerLogFormat, "Обновление успешно, cookie сохранены"));
                OnSessionRefreshed?.Invoke(this, UserSession!);
            }
            else
            {
                DebugLogger.Log(string.Format(RefreshTimerLogFormat, $"Ошибка обновления: {error}"));

                if (error == RefreshErrorType.InvalidRefreshToken)
                {
                    DebugLogger.Log(string.Format(RefreshTimerLogFormat, "Refresh_token невалиден, выполняем Logout"));
                    await LogoutAsync();
                }
                else
                {
                    // Временная ошибка — НЕ Logout, планируем повтор через 30 секунд
                    DebugLogger.Log($"[REFRESH_TIMER] Временная ошибка ({error}), повторная попытка позже. Logout НЕ выполняется.");
                    // IsSessionRestoringNow is still true at this point, so the retry timer also
                    // refreshes rather than logs out.
                    StartRefreshTimer(TimeSpan.FromSeconds(30), IsSessionRestoringNow);
                }
            }
            IsSessionRestoringNow = false;
        }
        /// <summary>
        /// Handler for sessions that are not refreshed: ends the session a minute before expiry
        /// through the same path as a user logout, including the revoke request and clearing
        /// storage.
        /// </summary>
        private async void ExitUserByTimer(object? sender, ElapsedEventArgs e)
        {
            Logger.Log(string.Format(SessionLogFormat, $"Начат выход из пользователя по таймеру"));
            RememberUser = false;
            await LogoutAsync();
        }
        /// <summary>
        /// Static, so every instance adds this same Cookie object to its own container; domain and
        /// root path are set so the container sends it with requests to the sign-in service.
        /// </summary>
        private static Cookie csrfTokenCookie = new Cookie("wgni_csrftoken", "api")
        {
            Domain = ".talritra.ru",
            Path = "/"
        };
    }
}
