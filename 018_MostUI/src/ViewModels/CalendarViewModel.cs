/*
 * Drives a calendar page shown in a web view. It asks the orchestrator to open or refresh the page
 * and turns the orchestrator's state changes into status text, bindable flags and command
 * availability. Through parameterless events it tells the view when to show or hide the web view
 * and the loading overlay and when to apply scaling. InitializeAsync and RefreshAsync share one
 * cancellation token source and the _isReady flag, which gates zoom and theme work. A logout
 * resets the orchestrator, clears cookies and reloads the page if the calendar is active. Dispose
 * cancels pending work and detaches both handlers.
 */
namespace Most.UI.ViewModels
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Common.Services.AuthenticationService;
    using Common.Services.NavigationService;
    using Engine.Services;
    using Helpers;
    using Helpers.Infrastructure;
    using Helpers.Infrastructure.MVVM;
    using Talritra;
    using Talritra.Application.Interfaces;
    using Model;
    using Services.Calendar;

    /// <summary>
    /// ViewModel календаря, Ого!
    /// </summary>
    public class CalendarViewModel : ThemeChangeableViewModel, ICalendarViewModel, IsAuthenticationable, IDisposable
    {

        private readonly ICalendarOrchestrator _orchestrator;
        private readonly ICalendarStateService _stateService;
        private readonly ICalendarPageService _pageService;
        private readonly ICalendarThemeService _calendarThemeService;

        private bool _isReady;
        /// <summary>
        /// Replaced on each InitializeAsync call. Refresh, zoom and theme work reuse its token, or
        /// run without one before the first initialization.
        /// </summary>
        private CancellationTokenSource _cts;
        private string _statusMessage;
        /// <summary>
        /// Expression-bodied, so every read asks the service locator again rather than caching the
        /// service.
        /// </summary>
        private IAuthenticationService _authService => ServiceLocator.GetService<IAuthenticationService>();
        private ISettingsService _settingsService => ServiceLocator.GetService<ISettingsService>();


        /// <summary>
        /// Запрос на отображение кнопки "Обновить".
        /// </summary>
        public event Action OnShowRefreshRequested;

        /// <summary>
        /// Запрос на отображение WebView2.
        /// </summary>
        public event Action OnShowWebViewRequested;

        /// <summary>
        /// Запрос на скрытие WebView2.
        /// </summary>
        public event Action OnHideWebViewRequested;

        /// <summary>
        /// Запрос на применение масштабного коэффициента.
        /// </summary>
        public event Action OnApplyScaleRequested;

        /// <summary>
        /// Запрос на появление заставки перед подгрузкой календаря.
        /// </summary>
        public event Action OnShowLoadingOverlayRequested;

        /// <summary>
        /// Запрос на закрытие заставки загрузки.
        /// </summary>
        public event Action OnHideLoadingOverlayRequested;

        /// <summary>
        /// Команда инициализации страницы календаря.
        /// </summary>
        public ICommand InitializeCommand { get; }

        /// <summary>
        /// Команда обновления страницы календаря.
        /// </summary>
        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Готов ли календарь.
        /// </summary>
        public bool IsReady => _isReady;

        /// <summary>
        /// Заблокирован ли календарь.
        /// </summary>
        public bool IsBlocked => _orchestrator.CurrentState == OrchestratorState.Blocked;

        /// <summary>
        /// Идет ли загрузка календаря.
        /// </summary>
        public bool IsLoading => _orchestrator.CurrentState == OrchestratorState.PreCheck ||
                                 _orchestrator.CurrentState == OrchestratorState.Navigation ||
                                 _orchestrator.CurrentState == OrchestratorState.Authorization ||
                                 _orchestrator.CurrentState == OrchestratorState.Transformation;

        /// <summary>
        /// Статус загрузки календаря.
        /// </summary>
        public string StatusMessage
        {
            get => this._statusMessage;
            set => this.SetAndNotify(ref this._statusMessage, value);
        }

        /// <summary>
        /// Текущее состояние календаря.
        /// </summary>
        public CalendarPageState CurrentState => this._stateService.CurrentState;

        /// <summary>
        /// Необходимо проведение авторизации.
        /// </summary>
        public bool IsAuthenticateNeeded => true;



        /// <summary>
        /// Создаёт календарь Ого!
        /// </summary>
        /// <param name="orchestrator"></param>
        /// <param name="stateService"></param>
        /// <param name="pageService"></param>
        /// <param name="calendarThemeService"></param>
        public CalendarViewModel(ICalendarOrchestrator orchestrator, ICalendarStateService stateService, ICalendarPageService pageService, ICalendarThemeService calendarThemeService)
        {
            this._orchestrator = orchestrator;
            this._stateService = stateService;
            this._pageService = pageService;
            this._calendarThemeService = calendarThemeService;

            this._orchestrator.StateChanged += this.OnOrchestratorStateChanged;

            // Initialization is allowed only when nothing is loading and the page is not ready
            // yet. Refresh is allowed when blocked, or whenever no load is running. Example: in
            // the Blocked state IsLoading is false, so both commands can run.
            this.InitializeCommand = new RelayCommandAsync(this.InitializeAsync, () => !this.IsLoading && !this.IsReady);
            this.RefreshCommand = new RelayCommandAsync(this.RefreshAsync, () => this.IsBlocked || !this.IsLoading);

            this.StatusMessage = "Загрузка календаря...";

            // Subscribing happens last, after every field the logout handler uses has been set.
            this.SubscribeToAuthEvents();
        }

        private void SubscribeToAuthEvents()
        {
            // Resolving the service or attaching the handler may throw; the error is logged so
            // construction still finishes.
            try
            {
                if (this._authService != null)
                {
                    this._authService.OnLogout += this.OnAuthServiceLogout;
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"[CalendarVM] Ошибка подписки на OnLogout: {ex.Message}");
            }
        }

        /// <summary>
        /// Инициализирует страницу календаря.
        /// </summary>
        public async Task InitializeAsync()
        {
            // Cancelling the previous source first means an earlier, still-running open sees its
            // token cancelled before the new source takes its place.
            this._cts?.Cancel();
            this._cts = new CancellationTokenSource();

            this.StatusMessage = "Загрузка календаря...";
            // The overlay is shown and the web view hidden before the await, so the half-loaded
            // page is never visible.
            this.ShowLoadingOverlay();
            this.HideWebView();

            try
            {
                var result = await this._orchestrator.OpenCalendarAsync(this._cts.Token);

                if (result.Success)
                {
                    this._isReady = true;
                    this.StatusMessage = "Календарь загружен";

                    // The web view is shown before the overlay is hidden, so the area is never
                    // blank, and scaling runs last, once the content is visible.
                    this.ShowWebView();
                    this.HideLoadingOverlay();
                    this.ApplyScale();
                }
                else
                {
                    this._isReady = false;
                    this.StatusMessage = result.ErrorMessage;
                    Logger.Log("[CalendarVM] [FAIL] Инициализация не удалась: " + result.ErrorMessage);
                    // Setting Blocked makes IsBlocked true, and that is what enables
                    // RefreshCommand after a failure.
                    this._orchestrator.SetState(OrchestratorState.Blocked);
                    this.HideLoadingOverlay();
                    (this.RefreshCommand as RelayCommandAsync)?.RaiseCanExecuteChanged();
                }
            }
            catch (OperationCanceledException)
            {
                // Reached when the token is cancelled and the orchestrator observes it, including
                // when a later InitializeAsync or Dispose cancels this run.
                this.StatusMessage = "Превышено время ожидания. Нажмите 'Обновить'.";
                this._orchestrator.SetState(OrchestratorState.Blocked);
                this.HideLoadingOverlay();
            }
            catch (Exception ex)
            {
                Logger.Log("[CalendarVM] [FAIL] Ошибка инициализации: " + ex.Message);
                this.StatusMessage = $"Ошибка: {ex.Message}. Нажмите 'Обновить'.";
                this._orchestrator.SetState(OrchestratorState.Blocked);
                this.HideLoadingOverlay();
            }
        }

        /// <summary>
        /// Обновляет страницу календаря.
        /// </summary>
        public async Task RefreshAsync()
        {
            Logger.Log("[CalendarVM] Запуск обновления");

            // Clearing the flag first keeps ApplyZoomAsync and OnThemeChanged from touching the
            // page while it reloads.
            this._isReady = false;
            this.StatusMessage = "Обновление...";

            this.ShowLoadingOverlay();
            this.HideWebView();

            try
            {
                // No new source is created here; before the first initialization the refresh
                // cannot be cancelled.
                var result = await this._orchestrator.RefreshAsync(this._cts?.Token ?? CancellationToken.None);

                if (result.Success)
                {
                    this._isReady = true;
                    this.StatusMessage = "Календарь обновлен";
                    this.ShowWebView();
                    this.HideLoadingOverlay();
                    this.ApplyScale();
                }
                else
                {
                    this._isReady = false;
                    this.StatusMessage = result.ErrorMessage;
                    Logger.Log("[CalendarVM] [FAIL] Обновление не удалось: " + result.ErrorMessage);
                    this._orchestrator.SetState(OrchestratorState.Blocked);
                    this.HideLoadingOverlay();
                }
            }
            catch (Exception ex)
            {
                // Unlike InitializeAsync, cancellation is not handled separately here; it ends up
                // in this general handler with its exception message.
                Logger.Log("[CalendarVM] [FAIL] Ошибка обновления: " + ex.Message);
                this.StatusMessage = $"Ошибка: {ex.Message}";
                this._isReady = false;
                this._orchestrator.SetState(OrchestratorState.Blocked);
                this.HideLoadingOverlay();
            }
            finally
            {
                (this.RefreshCommand as RelayCommandAsync)?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Maps each orchestrator state to a status text. A state not listed leaves the previous
        /// message in place.
        /// </summary>
        private void OnOrchestratorStateChanged(OrchestratorState state)
        {
            Logger.Log($"[CalendarVM] Оркестратор: {state}");

            switch (state)
            {
                case OrchestratorState.PreCheck:
                    this.StatusMessage = "Проверка данных для авторизации...";
                    break;
                case OrchestratorState.Navigation:
                    this.StatusMessage = "Загрузка календаря...";
                    break;
                case OrchestratorState.Authorization:
                    this.StatusMessage = "Авторизация на странице календаря...";
                    break;
                case OrchestratorState.Transformation:
                    this.StatusMessage = "Применение преобразований...";
                    break;
                case OrchestratorState.Ready:
                    this.StatusMessage = "Календарь готов";
                    break;
                case OrchestratorState.Blocked:
                    this.StatusMessage = "Данные для авторизации не получены";
                    break;
                case OrchestratorState.Error:
                    this.StatusMessage = "Произошла ошибка";
                    break;
            }

            // IsLoading and IsBlocked are computed from the orchestrator state, so the binding
            // learns of their change only through these explicit notifications.
            this.NotifyOfPropertyChange(nameof(this.IsLoading));
            this.NotifyOfPropertyChange(nameof(this.IsBlocked));
            this.NotifyOfPropertyChange(nameof(this.IsReady));

            (this.InitializeCommand as RelayCommandAsync)?.RaiseCanExecuteChanged();
            (this.RefreshCommand as RelayCommandAsync)?.RaiseCanExecuteChanged();
        }



        /// <summary>
        /// Применяет масштабирование.
        /// </summary>
        /// <param name="zoomLevel"></param>
        public async Task ApplyZoomAsync(double zoomLevel)
        {
            // Does nothing until the page has loaded, and also during a refresh because
            // RefreshAsync clears _isReady. Errors are logged and not rethrown.
            if (this._isReady && this._pageService != null)
            {
                try
                {
                    await this._pageService.ApplyZoomAsync(zoomLevel, this._cts?.Token ?? CancellationToken.None);
                }
                catch (Exception ex)
                {
                    Logger.Log("[CalendarVM] Ошибка применения масштаба: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Обработчик изменения темы.
        /// </summary>
        /// <param name="newTheme"></param>
        protected override async void OnThemeChanged(ThemeKind newTheme)
        {
            // Применяем тему только если календарь готов к работе.
            try
            {
                // The theme value is only logged; the service call receives just the token. The
                // try block is needed because this is async void and an escaping exception would
                // not reach the caller.
                if (this._isReady && this._calendarThemeService != null)
                {
                    // default here is CancellationToken.None, the same fallback used elsewhere.
                    await this._calendarThemeService.ApplyThemeBackgroundAsync(this._cts?.Token ?? default);

                    Logger.Log($"[CalendarVM] Тема обновлена: {newTheme}");
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"[CalendarVM] Ошибка при смене темы: {ex.Message}");
            }
        }





        /// <summary>
        /// Each helper raises its event only when the view has subscribed; with no handler the call
        /// does nothing.
        /// </summary>
        private void ShowLoadingOverlay() => this.OnShowLoadingOverlayRequested?.Invoke();

        private void HideLoadingOverlay() => this.OnHideLoadingOverlayRequested?.Invoke();

        private void ShowWebView() => this.OnShowWebViewRequested?.Invoke();

        private void HideWebView() => this.OnHideWebViewRequested?.Invoke();

        private void ShowRefresh() => this.OnShowRefreshRequested?.Invoke();

        private void ApplyScale() => this.OnApplyScaleRequested?.Invoke();



        /// <summary>
        /// Обработчик события Logout.
        /// </summary>
        public void OnAuthServiceLogout(object sender, EventArgs e)
        {
            // Запускаем асинхронную обработку.
            _ = Common.Utilities.ExecuteInUiHelper.ExecuteInUiThreadAsync(() => this.OnAuthServiceLogoutAsync(sender, e));
        }



        /// <summary>
        /// Started by OnAuthServiceLogout on the UI thread, also when a timer raised the logout.
        /// </summary>
        private async Task OnAuthServiceLogoutAsync(object sender, EventArgs e)
        {
            // Runs on the UI thread because OnAuthServiceLogout marshals it there. The steps run
            // in order: reset, mark not ready, clear cookies, then reload.
            Logger.Log("[CalendarVM] Выход из учетной записи, очистка состояния");

            // 1. Сбрасываем оркестратор.
            this._orchestrator.Reset();
            // Clearing the flag stops zoom and theme calls from reaching the page until it loads
            // again.
            this._isReady = false;

            // 2. Очищаем куки календаря.
            var navService = ServiceLocator.GetService<ICalendarNavigationService>();
            // Cookies are cleared before the reload below, so the new navigation starts without
            // them.
            if (navService != null)
            {
                await navService.ClearAllCookiesAsync();
            }

            // 3. Перезагружаем страницу, если календарь открыт.
            if (!Context.MainView.MainWindow.Menu.Calendar.IsActive)
            {
                // When the calendar page is not active, the state is only reset, and the page
                // reloads the next time it is opened.
                return;
            }

            var nav = ServiceLocator.GetService<INavigationService>();
            if (nav != null)
            {
                await nav.NavigateToAsync(NavigationDirection.Forward);
            }
        }

        /// <summary>
        /// Освобождает ресурсы.
        /// </summary>
        public void Dispose()
        {
            // Cancels any open or refresh still using the token before the source is disposed.
            this._cts?.Cancel();
            this._cts?.Dispose();
            this._orchestrator.StateChanged -= this.OnOrchestratorStateChanged;
            if (this._authService != null)
            {
                this._authService.OnLogout -= this.OnAuthServiceLogout;
            }
            // Passes the current authentication state to the settings service when it deletes the
            // user data folder.
            this._settingsService.DeleteUserDataFolder(this._authService.IsAuthenticated);
        }
    }
}
