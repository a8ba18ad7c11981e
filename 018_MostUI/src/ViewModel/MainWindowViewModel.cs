/*
 * Backs the main window. It keeps the window's bounds, state and small-screen mode, turns tray
 * events into commands, and hosts the toner, the in-window dialog and the loading progress that
 * other views reach through IHasToner, IHasDialogControl and IHasProgressControl. The constructor
 * wires each tray event to its matching command and starts mod auto-updates when the settings ask
 * for it. WindowOptions must be assigned before LoadOptions or CloseWindow runs, since both read
 * it without a null check. Report creation calls ExecuteInformationMenu both before and after
 * generating, and that method opens the settings information page on the UI dispatcher with
 * retries.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;
using Most.UI.Commands;
using Most.UI.Handlers.Modifications;
using Most.UI.Helpers.Infrastructure;
using RelayCommand = Most.UI.Helpers.Infrastructure.RelayCommand;
using Talritra;
using Talritra.Application;
using Talritra.Application.ViewModel;
using Talritra.Interfaces;
using Most.Engine.Services;
using Most.Engine.Model;
using Most.Common.Services.TrayService;
using Talritra.Application.Model;
using Most.Common.Services.AutoupdateServise;
using System;
using Most.Common.Services.NavigationService;
using Most.Common.Services.ReportServices;
using Most.UI.Helpers.Holiday;
using Most.Common.Utilites;
using Most.UI.Interfaces;
using Microsoft.Xaml.Behaviors.Core;

namespace Most.UI.ViewModel
{
    public class MainWindowViewModel : PropertyChangedBase, IHasToner, IHasDialogControl, IHasProgressControl
    {
        #region Fields

        /// <summary>
        /// CloseWindow sets this once and nothing resets it, so any later call returns at once
        /// without saving options or closing again.
        /// </summary>
        private bool _isClosing = false;

        private readonly Window _window;
        private readonly ITrayService _trayService;
        /// <summary>
        /// This is the local guard against overlapping ExecuteCreateReportAsync runs. It is checked
        /// together with the shared ReportStateService.Instance.IsReportGenerating flag.
        /// </summary>
        private bool _isReportCreationInProgress = false;

        /// <summary>
        /// The service is looked up from the service locator on every access rather than stored.
        /// </summary>
        private IDecorationService _decorationService => ServiceLocator.GetService<IDecorationService>();
        private readonly ISettingsService _settingsService;
        private readonly INavigationService _navigationService;
        private readonly IReportRunnerService _reportRunnerService;
        private readonly IModAutoUpdateService _modAutoUpdateService;
        private readonly StateProcessor _stateInstall;
        private bool _isHolidayAnimationEnabled = true;
        /// <summary>
        /// Caches the holiday buttons. The cache is filled on the first read during a holiday and
        /// is never cleared in this class.
        /// </summary>
        private IReadOnlyList<HolidayButtonModel> _holidayButtons;
        #endregion

        /// <summary>
        /// The sign-in dialog's view model, handed to Commands.AuthorizeClickCommand by the title bar.
        /// </summary>
        public ViewModel.Authorization.IAuthenticationViewModel Authentication { get; } = new ViewModel.Authorization.AuthenticationViewModel();

        #region CommandProperties
        public ICommand ExitCommand { get; }
        public ICommand ToggleWindowCommand { get; }
        public ICommand CreateReportCommand { get; }
        public ICommand CheckUpdatesCommand { get; }
        public ICommand RefreshModsMenuCommand { get; }
        public ICommand RefreshInfoMenuRequested { get; }
        public ICommand RefreshSettingsMenuCommand { get; }
        public ICommand ToggleHolidayAnimationCommand { get; }
        public RelayCommand<bool> AutoUpdateCommand { get; }
        #endregion

        #region Public Properties
        public string Title => "Most Korabli";

        public bool IsHolidayAnimationEnabled
        {
            get => _isHolidayAnimationEnabled;
            set
            {
                // The decoration service is told only when SetAndNotify reports that the value
                // actually changed.
                if (SetAndNotify(ref _isHolidayAnimationEnabled, value))
                {
                    _decorationService.SetDecorationsState(value);
                }
            }
        }

        public IReadOnlyList<HolidayButtonModel> HolidayButtons
        {
            get
            {
                // Outside a holiday this returns null without touching the cache, so buttons built
                // earlier are served again once HolidayHelper.IsHolidayNow is true.
                if (!HolidayHelper.IsHolidayNow)
                    return null;

                if (_holidayButtons == null)
                {
                    // If the actual holiday or its generator is null, the cache stays null and the
                    // generator is tried again on the next read.
                    _holidayButtons = HolidayHelper.ActualHoliday?.HolidayButtonsGenerator?.Invoke();
                }
                return _holidayButtons;
            }
        }


        /// <summary>
        /// ExecuteExit sets this to true just before it closes the window, and nothing in this
        /// class sets it back.
        /// </summary>
        public bool IsExitCalledFromTray { get; set; }

        /// <summary>
        /// Has no backing field and is read straight from the current settings, so
        /// OnSettingsChanged raises its change notification by hand.
        /// </summary>
        public bool ShowHolidayButtons =>
            _settingsService.CurrentSettings.ShowHolidayDecorations;

        public ILoadingProgressViewModel LoadingProgress { get; set; }

        /// <summary>
        /// Set by ApplicationAutoUpdateService when a newer build of the application is found.
        /// </summary>
        private bool _isAppUpdateAvailable;
        public bool IsAppUpdateAvailable
        {
            get => _isAppUpdateAvailable;
            set => SetAndNotify(ref _isAppUpdateAvailable, value);
        }

        private string _appUpdateVersion;
        public string AppUpdateVersion
        {
            get => _appUpdateVersion;
            set => SetAndNotify(ref _appUpdateVersion, value);
        }
        #endregion

        /// <summary>
        /// Stores the services and builds the commands, then subscribes to tray, auto-update,
        /// settings and holiday events, and finally creates the loading progress view model.
        /// </summary>
        public MainWindowViewModel(
            Window window,
            ITrayService trayService,
            ISettingsService settingsService,
            StateProcessor stateInstall,
            IModAutoUpdateService modAutoUpdateService,
            INavigationService navigationService,
            IReportRunnerService reportRunnerService) 
        {
            _window = window;
            _trayService = trayService;
            _stateInstall = stateInstall;
            _settingsService = settingsService;
            _navigationService = navigationService;
            _modAutoUpdateService = modAutoUpdateService;

            // Инициализация команд
            ExitCommand = new RelayCommand(ExecuteExit);
            ToggleWindowCommand = new RelayCommand(ExecuteToggleWindow);
            CheckUpdatesCommand = new RelayCommand(ExecuteCheckUpdates);
            AutoUpdateCommand = new RelayCommand<bool>(ExecuteAutoUpdate);
            RefreshInfoMenuRequested = new RelayCommand(ExecuteInformationMenu);
            ToggleHolidayAnimationCommand = new RelayCommand(ExecuteToggleHolidayAnimation);
            // The async lambda runs as fire-and-forget from Execute, so overlapping runs are
            // stopped only by the checks inside ExecuteCreateReportAsync.
            CreateReportCommand = new RelayCommand(async () => await ExecuteCreateReportAsync());


            _reportRunnerService = reportRunnerService;


            _trayService.ExitRequested += (s, e) => ExitCommand.Execute(null);

            _trayService.ToggleWindowRequested += (s, e) => ToggleWindowCommand.Execute(null);

            _trayService.CheckUpdatesRequested += (s, e) => CheckUpdatesCommand.Execute(null);
            _trayService.CreateReportRequested += (s, e) => CreateReportCommand.Execute(null);
            _trayService.RefreshInfoMenuRequested += (s, e) => RefreshInfoMenuRequested.Execute(null);

            // The event's bool payload becomes the command parameter, which RelayCommand<bool>
            // passes on to ExecuteAutoUpdate.
            _trayService.AutoUpdateToggled += (s, isEnabled) => AutoUpdateCommand.Execute(isEnabled);

            // Opens the Modifications page once the auto-update service reports installed updates.
            // Because of ConfigureAwait(false), the rest may run off the UI thread, and navigation
            // errors are logged here instead of escaping the async event handler.
            _modAutoUpdateService.UpdatesInstalled += async (s, e) =>
            {
                try
                {
                    await _navigationService.NavigateToAsync(NavigationDirection.Modifications, true).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.Log($"Ошибка при переходе на вкладку модификаций: {ex.Message}");
                }
            };

            settingsService.SettingsChanged += OnSettingsChanged;


            // Auto-updates are started here only when the saved setting is on. Later changes go
            // through ExecuteAutoUpdate.
            if (_settingsService.CurrentSettings.AutoUpdateMods)
            {
                _modAutoUpdateService.StartAutoUpdates();
            }

            _reportRunnerService = reportRunnerService;
            HolidayHelper.OnHolidayActivated += (e, args) => Refresh();

            this.LoadingProgress = new LoadingProgressViewModel();
        }

        private void ExecuteToggleHolidayAnimation()
        {
            IsHolidayAnimationEnabled = !IsHolidayAnimationEnabled;
        }

        private void ExecuteExit()
        {
            // Auto-updates are stopped before the window closes so no update run is left going
            // during the tray exit.
            _modAutoUpdateService.StopAutoUpdates();
            IsExitCalledFromTray = true;
            CloseWindow(_window);
        }

        public void CloseWindow(Window window)
        {
            if (_isClosing)
                return;
            _isClosing = true;

            // Decorations are switched back on before closing, whatever IsHolidayAnimationEnabled
            // holds. The field itself is left unchanged.
            _decorationService.SetDecorationsState(enabledState: true);

            SaveOptions(window);
            // Executing ApplicationCommands.Close with the window as its target leaves the actual
            // closing to whatever command binding handles Close for that window.
            ApplicationCommands.Close.Execute(null, window);
        }

        public void LoadOptions()
        {
            // Copies the stored options into the bound properties. The window state is set only to
            // Maximized or Normal, never Minimized.
            Left = WindowOptions.Left;
            Top = WindowOptions.Top;
            Width = WindowOptions.Width;
            Height = WindowOptions.Height;
            WindowState = WindowOptions.IsMaximized ? WindowState.Maximized : WindowState.Normal;
            IsSmallScreenMode = WindowOptions.IsSmallScreenMode;
        }

        private void SaveOptions(Window window)
        {
            // The bound position and size are saved as one Rect in RestoreBounds, while
            // LoadOptions reads the separate Left, Top, Width and Height of WindowOptions.
            WindowOptions.RestoreBounds = new Rect(Left, Top, Width, Height);
            WindowOptions.IsMaximized = WindowState == WindowState.Maximized;
            WindowOptions.IsSmallScreenMode = IsSmallScreenMode;
        }
        private void ExecuteToggleWindow()
        {
            // The window counts as hidden when it is minimized or out of the taskbar. Either case
            // restores it; otherwise it gets minimized.
            if (_window.WindowState == WindowState.Minimized || !_window.ShowInTaskbar)
            {
                _window.WindowState = WindowState.Normal;
                _window.ShowInTaskbar = true;
                _window.Activate();
                // Setting Topmost to true and straight back to false brings the window in front of
                // other windows without leaving it pinned on top.
                _window.Topmost = true;
                _window.Topmost = false;
            }
            else
            {
                _window.WindowState = WindowState.Minimized;

                // With minimize-to-tray on, the minimized window also leaves the taskbar and has
                // to be restored from the tray.
                if (_settingsService.CurrentSettings.MinimizeToTrayInsteadClosing)
                    _window.ShowInTaskbar = false;
                else
                    _window.ShowInTaskbar = true;
            }
        }


        private void ExecuteCheckUpdates()
        {
            try
            {
                // This is flagged as a manual check. Exceptions thrown synchronously by
                // RunUpdateCheck are logged, not rethrown.
                _modAutoUpdateService.RunUpdateCheck(isManualCheck: true);
            }
            catch (Exception ex)
            {
                Talritra.Logger.Log($"Ошибка при запуске обновления: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs as async void, so commands and ExecuteCreateReportAsync start it without waiting.
        /// Its failures never reach them and are only logged.
        /// </summary>
        private async void ExecuteInformationMenu()
        {
            // Up to 3 attempts. Before attempts 2 and 3, it waits CalculateExponentialBackoff(1, 1000, 8000)
            // and then (2, 1000, 8000) ms: about 1 s, then 2 s.
            int maxRetries = 3;
            int retryCount = 0;

            while (retryCount < maxRetries)
            {
                try
                {
                    if (retryCount > 0)
                    {
                        int delay = RetryHelper.CalculateExponentialBackoff(retryCount, 1000, 8000);
                        Talritra.Logger.Log($"[ExecuteInformationMenu] Повторная попытка {retryCount}/{maxRetries} через {delay}мс...");
                        await Task.Delay(delay);
                    }

                    await ExecuteGoToInformationMenu();
                    return; // Успешное выполнение - выходим
                }
                catch (Exception ex) when (retryCount < maxRetries - 1 && !RetryHelper.IsFatalException(ex))
                {
                    // Reached only while attempts remain and RetryHelper does not call the
                    // exception fatal. For example, a failure with retryCount 0 is logged, counted
                    // and retried, but a failure with retryCount 2 fails the filter and goes to
                    // the final catch.
                    Talritra.Logger.Log($"[ExecuteInformationMenu] Ошибка (попытка {retryCount + 1}): {ex.Message}");
                }
                catch (Exception ex)
                {
                    // Критическая ошибка - логируем и выходим
                    Talritra.Logger.Log($"[ExecuteInformationMenu] Финальная ошибка: {ex.Message}");
                    // A fatal or last-attempt failure ends the loop, and the summary log line
                    // below is still written even when the loop stopped early.
                    break;
                }

                retryCount++;
            }

            // Reached only after a failure, because success returns from inside the loop.
            Talritra.Logger.Log($"[ExecuteInformationMenu] Не удалось выполнить ExecuteInformationMenu после {maxRetries} попыток");
        }

        private void ExecuteAutoUpdate(bool isEnabled)
        {
            var settings = _settingsService.CurrentSettings;
            // The new flag is saved to the settings before the auto-update service is started or
            // stopped.
            settings.AutoUpdateMods = isEnabled;

            _settingsService.SaveSettings(settings, null);

            if (isEnabled)
            {
                _modAutoUpdateService.StartAutoUpdates();
            }
            else
            {
                _modAutoUpdateService.StopAutoUpdates();
            }
        }

        private async Task ExecuteCreateReportAsync()
        {
            // If either the local flag or the shared report-state flag is set, the call is skipped
            // with only a log line.
            if (_isReportCreationInProgress || ReportStateService.Instance.IsReportGenerating)
            {
                Logger.Log("Создание отчета уже запущено, пропускаем дублирующий вызов");
                return;
            }

            _isReportCreationInProgress = true;

            try
            {
                // ExecuteInformationMenu is not awaited, so navigation to the information page
                // runs alongside report generation. It is called again in finally, after success
                // or failure.
                ExecuteInformationMenu();
                await _reportRunnerService.RunReportGenerationAsync(null);
            }
            finally
            {
                // Clearing the flag in finally means a failed run does not block later reports.
                // The exception still propagates to the command's async lambda.
                _isReportCreationInProgress = false;
                ExecuteInformationMenu();
            }
        }

        private void OnSettingsChanged(object sender, Engine.Model.Settings newSettings)
        {
            // Keeps the tray behavior in line with the new setting and refreshes the computed
            // ShowHolidayButtons binding.
            _trayService.UpdateTrayBehavior(newSettings.MinimizeToTrayInsteadClosing);
            NotifyOfPropertyChange(nameof(ShowHolidayButtons));
        }

        #region NavigationToInformation
        private async Task ExecuteGoToInformationMenu()
        {
            // Throwing instead of returning lets ExecuteInformationMenu count this as a failed
            // attempt, which is retried unless RetryHelper.IsFatalException rejects it.
            if (Application.Current?.Dispatcher == null || Application.Current.Dispatcher.HasShutdownStarted)
            {
                throw new InvalidOperationException("[ExecuteInformationMenu] Диспетчер UI недоступен");
            }

            // The settings section and then its information item are selected on the UI thread at
            // ApplicationIdle priority, which runs after higher-priority dispatcher work such as
            // input and layout.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                NavigationMenuCommands.SelectSettingsItem.Execute(null);
                SettingsMenuCommands.SelectInformationItem.Execute(null);
            }, DispatcherPriority.ApplicationIdle);
        }
        #endregion

        #region Properties

        private bool isSmallScreenMode = false;

        public bool IsSmallScreenMode
        {
            get
            {
                return isSmallScreenMode;
            }
            set
            {
                SetAndNotify(ref isSmallScreenMode, value);
            }
        }

        private double top;

        public double Top
        {
            get => top;
            set => SetAndNotify(ref top, value);
        }

        private double left;

        public double Left
        {
            get => left;
            set => SetAndNotify(ref left, value);
        }

        /// <summary>
        /// The default size matches both the minimum size and the small-screen size used by
        /// ResetSize.
        /// </summary>
        private double width = 1275;

        public double Width
        {
            get => width;
            set => SetAndNotify(ref width, value);
        }

        private double height = 660;

        public double Height
        {
            get => height;
            set => SetAndNotify(ref height, value);
        }

        private double minWidth = 1275;

        public double MinWidth
        {
            get => minWidth;
            set => SetAndNotify(ref minWidth, value);
        }

        private double minHeight = 660;

        public double MinHeight
        {
            get => minHeight;
            set => SetAndNotify(ref minHeight, value);
        }


        private WindowState windowState;

        public WindowState WindowState
        {
            get { return windowState; }
            set { SetAndNotify(ref windowState, value); }
        }

        private MainWindowOptions _windowOptions;

        public MainWindowOptions WindowOptions
        {
            get { return _windowOptions; }
            set
            {
                // Only the reference is replaced, and no change notification is raised for
                // WindowOptions.
                if (!ReferenceEquals(_windowOptions, value))
                {
                    _windowOptions = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Сброс размеров
        /// </summary>
        public void ResetSize()
        {
            // Small-screen mode resets to 1275 by 660, the same as the MinWidth and MinHeight
            // defaults. Otherwise the size becomes 1525 by 800.
            if (IsSmallScreenMode)
            {
                Width = 1275;
                Height = 660;
            }
            else
            {
                Width = 1525;
                Height = 800;
            }
        }

        #region IHasProgressControl
        /// <summary>
        /// The message is set before IsLoading, so the progress shows its text as soon as it
        /// appears.
        /// </summary>
        void IHasProgressControl.ShowProgress(string message)
        {
            LoadingProgress.Message = message;
            LoadingProgress.IsLoading = true;
        }

        /// <summary>
        /// Only IsLoading is cleared, and the last message stays on LoadingProgress.
        /// </summary>
        void IHasProgressControl.HideProgress()
        {
            LoadingProgress.IsLoading = false;
        }
        #endregion


        #region IHasTonerControl
        private bool isTonerVisible;
        public bool IsTonerVisible
        {
            get => isTonerVisible;
            set
            {
                SetAndNotify(ref isTonerVisible, value);
            }
        }

        /// <summary>
        /// IHasToner, IHasDialogControl, ShowDialog and HideDialog all share IsTonerVisible, so
        /// hiding the toner through any of them hides it for all.
        /// </summary>
        void IHasToner.ShowToner()
        {
            IsTonerVisible = true;
        }

        void IHasToner.HideToner()
        {
            IsTonerVisible = false;
        }
        #endregion

        #region IHasDialogControl
        private IDialogViewModelBase dialog;
        /// <summary>
        /// Dialog shown inside the main window over the toner; null when none is open.
        /// </summary>
        public IDialogViewModelBase Dialog
        {
            get => dialog;
            set => SetAndNotify(ref dialog, value);
        }

        public void ShowDialog(IDialogViewModelBase dialogViewModel)
        {
            // The toner is shown before the dialog is assigned. HideDialog reverses the order and
            // clears the dialog before hiding the toner.
            IsTonerVisible = true;
            Dialog = dialogViewModel;
        }

        public void HideDialog()
        {
            Dialog = null;
            IsTonerVisible = false;
        }

        /// <summary>
        /// These explicit implementations let the dialog interface expose its own ShowToner and
        /// HideToner while acting on the same IsTonerVisible as IHasToner.
        /// </summary>
        void IHasDialogControl.ShowToner() => IsTonerVisible = true;

        void IHasDialogControl.HideToner() => IsTonerVisible = false;
        #endregion
    }
}
