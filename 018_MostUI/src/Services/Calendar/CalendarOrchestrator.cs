/*
 * Drives a web view through opening the daily calendar page in four stages (checking that login
 * data exists, navigating, authorizing and reshaping the page) and reports the outcome as one
 * OrchestratorResult. OpenCalendarAsync runs the stages in order under one overall timeout and
 * gives each stage its own shorter linked timeout. It stops at the first stage that fails and
 * returns a state and a user-facing message. Progress is published through SetState and the
 * StateChanged event, and _state and _startTime are shared across a run. A semaphore lets only one
 * run proceed at a time; RefreshAsync resets the state and then starts a new run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Talritra;
using Most.Common.Services.AuthenticationService;

namespace Most.UI.Services.Calendar
{
    public class CalendarOrchestrator : ICalendarOrchestrator
    {
        /// <summary>
        /// Single-slot semaphore that makes OpenCalendarAsync non-reentrant. A second call made
        /// while a run holds it is rejected at once instead of waiting in a queue.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private readonly IAuthenticationService _authService;
        private readonly ICalendarNavigationService _navigationService;
        private readonly ICalendarPageService _pageService;
        private readonly ICalendarSessionService _sessionService;
        private readonly ICalendarThemeService _themeService;
        private readonly IWebViewProvider _webViewProvider;

        /// <summary>
        /// Current stage of the run; it changes only through SetState and Reset, and both raise
        /// StateChanged.
        /// </summary>
        private OrchestratorState _state;
        /// <summary>
        /// Set when a run acquires the lock; CreateErrorResult and the success path measure
        /// ElapsedTime from it.
        /// </summary>
        private DateTime _startTime;

        /// <summary>
        /// MaxDataRetries bounds the pre-check loop, MaxAuthRetries bounds the login loop, and
        /// RetryDelayMs is the pause between their attempts.
        /// </summary>
        private const int MaxDataRetries = 3;
        private const int MaxAuthRetries = 3;
        private const int RetryDelayMs = 500;
        private const int TotalTimeoutMs = 15000;
        private const string LogPrefix = "[Orchestrator]";

        /// <summary>
        /// Raised with the new state when SetState changes it, and raised on every Reset even if
        /// the state is already Idle.
        /// </summary>
        public event Action<OrchestratorState> StateChanged;

        public OrchestratorState CurrentState => _state;

        public CalendarOrchestrator(
            IAuthenticationService authService,
            ICalendarNavigationService navigationService,
            ICalendarPageService pageService,
            ICalendarSessionService sessionService,
            ICalendarThemeService themeService,
            IWebViewProvider webViewProvider)
        {
            _authService = authService;
            _navigationService = navigationService;
            _pageService = pageService;
            _sessionService = sessionService;
            _themeService = themeService;
            _webViewProvider = webViewProvider;
        }

        /// <summary>
        /// Runs the stage pipeline and always returns a result instead of throwing for stage
        /// failures, timeouts or other exceptions. Each failing branch first moves the state to
        /// Blocked or Error and then builds the result from that state.
        /// </summary>
        public async Task<OrchestratorResult> OpenCalendarAsync(CancellationToken cancellationToken = default)
        {
            // A zero timeout makes this a non-blocking try: if a run already holds the lock, the
            // caller immediately gets a failure that carries the current state, and _startTime is
            // left untouched.
            if (!await _lock.WaitAsync(0, cancellationToken))
                return new OrchestratorResult
                {
                    Success = false,
                    ErrorMessage = "Операция уже выполняется",
                    FinalState = _state
                };

            _startTime = DateTime.UtcNow;

            try
            {
                // The overall source is linked to the caller's token, so either the caller
                // cancelling or the 7-second limit ends the run. Each stage below links its own
                // shorter timeout to this token.
                using (var overallCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    overallCts.CancelAfter(TimeSpan.FromSeconds(7));
                    var token = overallCts.Token;

                    // ═══════════════════════════════════════════════════
                    // ЭТАП 1: ПРЕ-ПРОВЕРКА ДАННЫХ (< 2 секунды)
                    // ═══════════════════════════════════════════════════
                    SetState(OrchestratorState.PreCheck);

                    // Pre-check gets 2 s. An OperationCanceledException thrown by its retry delay
                    // is not caught inside CheckDataAvailabilityAsync, so it reaches the timeout
                    // handler of this method.
                    using (var preCheckCts = CancellationTokenSource.CreateLinkedTokenSource(token))
                    {
                        preCheckCts.CancelAfter(TimeSpan.FromSeconds(2));
                        if (!await CheckDataAvailabilityAsync(preCheckCts.Token))
                        {
                            SetState(OrchestratorState.Blocked);
                            return CreateErrorResult("Данные для авторизации не получены. Проверьте подключение к интернету.", OrchestratorState.Blocked);
                        }
                    }

                    // ═══════════════════════════════════════════════════
                    // ЭТАП 2: НАВИГАЦИЯ (< 3 секунд)
                    // ═══════════════════════════════════════════════════
                    SetState(OrchestratorState.Navigation);

                    bool navigationResult = false;

                    // At most two navigation attempts, each with a fresh 3-second source so the
                    // second attempt is not cut short by the first one's timer. A 500 ms pause is
                    // inserted only after the first failure.
                    for (int retry = 0; retry < 2; retry++)
                    {
                        // Stops retrying once the overall 7-second budget or the caller's token
                        // has fired; navigationResult then stays false.
                        if (token.IsCancellationRequested)
                            break;

                        using (var navCts = CancellationTokenSource.CreateLinkedTokenSource(token))
                        {
                            navCts.CancelAfter(TimeSpan.FromSeconds(3));
                            navigationResult = await NavigateToCalendarAsync(navCts.Token);

                            if (navigationResult)
                            {
                                break;
                            }

                            if (retry == 0)
                            {
                                Logger.Log($"{LogPrefix} [Navigation] Первая попытка не удалась, повтор через {RetryDelayMs} мс...");
                                await Task.Delay(RetryDelayMs, token);
                            }
                        }
                    }

                    // Reached with false after both attempts fail or when the loop breaks on
                    // cancellation; both cases give the same "could not load" result.
                    if (!navigationResult)
                    {
                        SetState(OrchestratorState.Error);
                        return CreateErrorResult("Не удалось загрузить страницу календаря. Попробуйте обновить.", OrchestratorState.Error);
                    }

                    // ═══════════════════════════════════════════════════
                    // ЭТАП 3: АВТОРИЗАЦИЯ (< 3 секунд)
                    // ═══════════════════════════════════════════════════
                    SetState(OrchestratorState.Authorization);

                    // Authorization gets 3 s. AuthorizeAsync does not catch cancellation from its
                    // own delays, so a timeout here lands in the OperationCanceledException
                    // handler below rather than in the error branch.
                    using (var authCts = CancellationTokenSource.CreateLinkedTokenSource(token))
                    {
                        authCts.CancelAfter(TimeSpan.FromSeconds(3));
                        if (!await AuthorizeAsync(authCts.Token))
                        {
                            SetState(OrchestratorState.Error);
                            return CreateErrorResult("Не удалось авторизоваться на странице календаря. Попробуйте обновить.", OrchestratorState.Error);
                        }
                    }

                    // ═══════════════════════════════════════════════════
                    // ЭТАП 4: ПРЕОБРАЗОВАНИЯ (< 2 секунды)
                    // ═══════════════════════════════════════════════════
                    SetState(OrchestratorState.Transformation);

                    // TransformCalendarAsync catches its own exceptions, so this branch covers
                    // both its failures and its timeouts.
                    using (var transCts = CancellationTokenSource.CreateLinkedTokenSource(token))
                    {
                        transCts.CancelAfter(TimeSpan.FromSeconds(2));
                        if (!await TransformCalendarAsync(transCts.Token))
                        {
                            SetState(OrchestratorState.Error);
                            return CreateErrorResult("Не удалось преобразовать страницу календаря. Попробуйте обновить.", OrchestratorState.Error);
                        }
                    }

                    Logger.Log($"{LogPrefix} [Этап 4/4] [OK] Преобразования применены успешно");

                    // Ready is set only after all four stages succeed, just before the success
                    // result is built.
                    SetState(OrchestratorState.Ready);

                    var elapsed = DateTime.UtcNow - _startTime;
                    return new OrchestratorResult
                    {
                        Success = true,
                        FinalState = OrchestratorState.Ready,
                        ElapsedTime = elapsed
                    };
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation from any stage that lets it escape ends here, whether the 7-second
                // overall limit, a stage limit or the caller's token fired, and all are reported
                // with the same timeout message.
                SetState(OrchestratorState.Error);
                return CreateErrorResult("Превышено время ожидания (7 секунд). Попробуйте обновить страницу.", OrchestratorState.Error);
            }
            catch (Exception ex)
            {
                SetState(OrchestratorState.Error);
                return CreateErrorResult($"Ошибка: {ex.Message}", OrchestratorState.Error);
            }
            finally
            {
                // Released on every path after the lock was taken, including the early stage
                // returns, so the next OpenCalendarAsync call can run.
                _lock.Release();
            }
        }

        /// <summary>
        /// Builds a failed result whose elapsed time runs from the _startTime of the current run.
        /// </summary>
        private OrchestratorResult CreateErrorResult(string message, OrchestratorState state)
        {
            var result = new OrchestratorResult
            {
                Success = false,
                ErrorMessage = message,
                FinalState = state,
                ElapsedTime = DateTime.UtcNow - _startTime
            };
            return result;
        }

        /// <summary>
        /// Counts login data as present in three ways, tried in order on each attempt: an in-memory
        /// user session with both SessionId and Tspaid, a session restored by the authentication
        /// service, or a sessionid cookie in the web view. Up to three attempts are made with 500
        /// ms pauses between them.
        /// </summary>
        private async Task<bool> CheckDataAvailabilityAsync(CancellationToken cancellationToken)
        {
            for (int attempt = 1; attempt <= MaxDataRetries; attempt++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Log($"[Orchestrator] [PreCheck] Отмена операции");
                    return false;
                }

                Logger.Log($"{LogPrefix} [PreCheck] Попытка {attempt}/{MaxDataRetries}");

                // A valid session alone is not enough. With an empty SessionId or Tspaid the code
                // falls through to the restore and cookie checks instead of returning.
                if (_authService?.UserSession?.IsValid == true)
                {
                    Logger.Log($"[Orchestrator] [PreCheck] [OK] UserSession валиден (Username: {_authService.UserSession.Username})");
                    Logger.Log($"[Orchestrator] [PreCheck]    SessionId: {(string.IsNullOrEmpty(_authService.UserSession.SessionId) ? "[FAIL] ОТСУТСТВУЕТ" : "[OK] ПРИСУТСТВУЕТ")}");
                    Logger.Log($"[Orchestrator] [PreCheck]    Tspaid: {(string.IsNullOrEmpty(_authService.UserSession.Tspaid) ? "[FAIL] ОТСУТСТВУЕТ" : "[OK] ПРИСУТСТВУЕТ")}");

                    if (!string.IsNullOrEmpty(_authService.UserSession.SessionId) &&
                        !string.IsNullOrEmpty(_authService.UserSession.Tspaid))
                        return true;
                }

                // Restoration is skipped while another restore is running. After a successful
                // restore only IsValid is checked, not SessionId or Tspaid.
                if (_authService != null && !_authService.IsSessionRestoringNow)
                {
                    Logger.Log($"[Orchestrator] [PreCheck] Попытка восстановления сессии...");
                    if (await _authService.RestoreUserSessionAsync())
                    {
                        if (_authService.UserSession?.IsValid == true)
                        {
                            Logger.Log($"[Orchestrator] [PreCheck] [OK] Сессия восстановлена успешно");
                            return true;
                        }
                    }
                    Logger.Log($"[Orchestrator] [PreCheck] [FAIL] Восстановление сессии не удалось");
                }

                try
                {
                    // Cookie lookup gets at most 1 s of the 2-second pre-check budget. Its timeout
                    // and other errors are logged and swallowed so that the next attempt can still
                    // run.
                    using (var cookieCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                    {
                        cookieCts.CancelAfter(TimeSpan.FromSeconds(1));

                        var webView = await _webViewProvider.GetWebViewAsync(cookieCts.Token);
                        if (webView?.CookieManager != null)
                        {
                            var cookies = await webView.CookieManager.GetCookiesAsync("https://tanki.su");
                            foreach (var cookie in cookies)
                            {
                                // Only a cookie named sessionid with a 32-character value that
                                // expires later than local now counts. For example, a 31-character
                                // value, or one that expired a minute ago, is ignored.
                                if (cookie.Name == "sessionid" && cookie.Value?.Length == 32 && cookie.Expires > DateTime.Now)
                                    return true;
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    Logger.Log($"[Orchestrator] [PreCheck] Таймаут получения cookie, продолжаем");
                }
                catch (Exception ex)
                {
                    Logger.Log($"[Orchestrator] [PreCheck] Ошибка чтения cookie: {ex.Message}");
                }

                // No pause after the last attempt. Task.Delay throws if the pre-check token fires,
                // and that exception leaves this method.
                if (attempt < MaxDataRetries)
                {
                    Logger.Log($"{LogPrefix} [PreCheck] Повторная проверка через {RetryDelayMs} мс...");
                    await Task.Delay(RetryDelayMs, cancellationToken);
                }
            }

            Logger.Log($"{LogPrefix} [PreCheck] [FAIL] Данные для авторизации не найдены после {MaxDataRetries} попыток");
            return false;
        }

        /// <summary>
        /// Starts navigation and then polls the URL up to 50 times at 100 ms, about 5 s, although
        /// the caller's 3-second token usually ends the wait first. Any exception, including that
        /// cancellation, is caught and turned into false.
        /// </summary>
        private async Task<bool> NavigateToCalendarAsync(CancellationToken cancellationToken)
        {
            try
            {
                await _navigationService.InitializeAndNavigateAsync(cancellationToken);

                for (int i = 0; i < 50; i++)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return false;

                    var url = await _pageService.GetCurrentUrlAsync(cancellationToken);

                    // Both the calendar page and a sign-in or login page count as a finished
                    // navigation. The sign-in case is left for AuthorizeAsync to handle.
                    if (url.Contains("/daily-check-in/") && !url.Contains("/auth/oid/"))
                    {
                        return true;
                    }

                    if (url.Contains("/signin") || url.Contains("/login"))
                    {
                        return true;
                    }

                    await Task.Delay(100, cancellationToken);
                }

                var finalUrl = await _pageService.GetCurrentUrlAsync(cancellationToken);
                Logger.Log($"[Orchestrator] [Navigation] [FAIL] Не удалось загрузить страницу, текущий URL: {finalUrl}");
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log($"[Orchestrator] [Navigation] [FAIL] Ошибка: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Has two paths. If a sessionid cookie is valid, it only waits for the redirect to the
        /// calendar. Otherwise it runs up to three attempts that read the page state through script
        /// and react to it. Cancellation thrown by the delays and URL reads is not caught here.
        /// </summary>
        private async Task<bool> AuthorizeAsync(CancellationToken cancellationToken)
        {
            if (await _pageService.IsSessionValidAsync(cancellationToken))
            {
                var currentUrl = await _pageService.GetCurrentUrlAsync(cancellationToken);

                if (currentUrl.Contains("/daily-check-in/") && !currentUrl.Contains("/auth/oid/"))
                {
                    return true;
                }

                // 20 polls at 250 ms make the 5 seconds named in the log, but the caller's
                // 3-second token stops it sooner by throwing from Task.Delay.
                for (int i = 0; i < 20; i++)
                {
                    await Task.Delay(250, cancellationToken);
                    currentUrl = await _pageService.GetCurrentUrlAsync(cancellationToken);

                    if (currentUrl.Contains("/daily-check-in/") && !currentUrl.Contains("/auth/oid/"))
                    {
                        return true;
                    }
                }

                Logger.Log($"[Orchestrator] [Authorization] [FAIL] Редирект не выполнен за 5 секунд");
                return false;
            }

            Logger.Log($"[Orchestrator] [Authorization] Требуется авторизация");

            for (int attempt = 1; attempt <= MaxAuthRetries; attempt++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Log($"[Orchestrator] [Authorization] Отмена операции");
                    return false;
                }

                Logger.Log($"{LogPrefix} [Authorization] Попытка {attempt}/{MaxAuthRetries}");

                // Starts as LOADING so that a timed-out state check is treated like a page still
                // loading.
                var pageState = "LOADING";
                try
                {
                    using (var checkCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                    {
                        checkCts.CancelAfter(TimeSpan.FromSeconds(2));
                        // The state read gets its own 2-second limit. Its cancellation is caught
                        // below and the attempt is spent on a pause; the outer token still ends
                        // the loop.
                        pageState = await _pageService.CheckPageStateAsync(checkCts.Token);
                    }
                }
                catch (OperationCanceledException)
                {
                    await Task.Delay(RetryDelayMs, cancellationToken);
                    continue;
                }

                // An authenticated page that does not redirect within 20 polls ends authorization
                // with false at once, without using the remaining attempts.
                if (pageState == "AUTHENTICATED")
                {
                    var currentUrl = await _pageService.GetCurrentUrlAsync(cancellationToken);

                    if (currentUrl.Contains("/daily-check-in/") && !currentUrl.Contains("/auth/oid/"))
                    {
                        return true;
                    }

                    for (int i = 0; i < 20; i++)
                    {
                        await Task.Delay(250, cancellationToken);
                        currentUrl = await _pageService.GetCurrentUrlAsync(cancellationToken);

                        if (currentUrl.Contains("/daily-check-in/") && !currentUrl.Contains("/auth/oid/"))
                        {
                            return true;
                        }
                    }

                    return false;
                }
                else if (pageState == "LOGIN_FOUND")
                {
                    // After a successful click, the redirect wait falls through to the common
                    // pause and the next attempt if the calendar URL never appears.
                    if (await _pageService.ClickLoginButtonAsync(cancellationToken))
                    {
                        for (int i = 0; i < 20; i++)
                        {
                            await Task.Delay(250, cancellationToken);
                            var currentUrl = await _pageService.GetCurrentUrlAsync(cancellationToken);

                            if (currentUrl.Contains("/daily-check-in/") && !currentUrl.Contains("/auth/oid/"))
                            {
                                return true;
                            }

                            // Logs on i = 0, 4, 8, 12 and 16, that is at 0, 1000, 2000, 3000 and
                            // 4000 ms of waiting.
                            if (i % 4 == 0)
                            {
                                Logger.Log($"{LogPrefix} [Authorization] Ожидание редиректа... ({(i * 250)} мс)");
                            }
                        }
                    }
                    else
                    {
                        Logger.Log($"[Orchestrator] [Authorization] [FAIL] Не удалось нажать кнопку входа");
                    }
                }
                else if (pageState == "LOADING")
                {
                    // LOADING uses up an attempt. Three LOADING readings in a row therefore end in
                    // failure after about 1.5 s of pauses.
                    await Task.Delay(RetryDelayMs, cancellationToken);
                    continue;
                }
                else
                {
                    // Also reached when the state script returns null, because the value then
                    // matches none of the known strings.
                    Logger.Log($"[Orchestrator] [Authorization] Неизвестное состояние страницы: {pageState}");
                }

                if (attempt < MaxAuthRetries)
                {
                    await Task.Delay(RetryDelayMs, cancellationToken);
                }
            }

            Logger.Log($"{LogPrefix} [Authorization] [FAIL] Авторизация не удалась после {MaxAuthRetries} попыток");
            return false;
        }

        /// <summary>
        /// Waits up to 30 × 100 ms for the calendar URL and returns false at once if a sign-in or
        /// login URL appears. It then hides elements and rebuilds the grid, each under its own
        /// 2-second limit, and finally applies the theme background and captures cookies into the
        /// session. Every exception is caught and turned into false.
        /// </summary>
        private async Task<bool> TransformCalendarAsync(CancellationToken cancellationToken)
        {
            try
            {
                bool isCalendarPage = false;
                string currentUrl = string.Empty;

                for (int wait = 0; wait < 30; wait++)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return false;

                    currentUrl = await _pageService.GetCurrentUrlAsync(cancellationToken);

                    if (currentUrl.Contains("/daily-check-in/") && !currentUrl.Contains("/auth/oid/"))
                    {
                        isCalendarPage = true;
                        break;
                    }

                    if (currentUrl.Contains("/signin") || currentUrl.Contains("/login"))
                    {
                        return false;
                    }

                    await Task.Delay(100, cancellationToken);
                }

                if (!isCalendarPage)
                {
                    Logger.Log($"[Orchestrator] [Transformation] [FAIL] Не удалось дождаться страницы календаря, текущий URL: {currentUrl}");
                    return false;
                }

                using (var hideCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    hideCts.CancelAfter(TimeSpan.FromSeconds(2));
                    await _pageService.HideExtraElementsAsync(hideCts.Token);
                }

                using (var hideCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    hideCts.CancelAfter(TimeSpan.FromSeconds(2));
                    await _pageService.ReorganizeCalendarAsync(hideCts.Token);
                }

                // Theme and cookie capture use the whole stage token, so together they have only
                // what is left of the stage's 2 seconds.
                await _themeService.ApplyThemeBackgroundAsync(cancellationToken);
                await _sessionService.CaptureCookiesToSessionAsync(cancellationToken);

                return true;
            }
            catch (OperationCanceledException)
            {
                Logger.Log($"[Orchestrator] [Transformation] [FAIL] Превышено время ожидания преобразований");
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log($"[Orchestrator] [Transformation] [FAIL] Ошибка: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Clears the state to Idle and then runs the full pipeline again, including the lock
        /// check.
        /// </summary>
        public async Task<OrchestratorResult> RefreshAsync(CancellationToken cancellationToken = default)
        {
            Reset();
            return await OpenCalendarAsync(cancellationToken);
        }

        /// <summary>
        /// Unlike SetState, this always raises StateChanged, so listeners are told about Idle even
        /// if the state was already Idle.
        /// </summary>
        public void Reset()
        {
            Logger.Log($"[Orchestrator] Сброс состояния оркестратора");
            _state = OrchestratorState.Idle;
            StateChanged?.Invoke(_state);
        }

        /// <summary>
        /// Publicly callable. The change-only check means that repeating the same state neither
        /// logs nor raises StateChanged.
        /// </summary>
        public void SetState(OrchestratorState newState)
        {
            if (_state != newState)
            {
                var oldState = _state;
                _state = newState;
                Logger.Log($"{LogPrefix} Состояние принудительно установлено: {oldState} → {newState}");
                StateChanged?.Invoke(newState);
            }
        }
    }
}
