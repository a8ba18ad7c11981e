/*
 * Checks on a timer whether the running application must be upgraded, and shows the result in the
 * UI. Each timer tick only registers a task with the update coordinator. The coordinator later
 * calls CheckForUpdatesInternalAsync with its own cancellation token. That method reloads host
 * data through a WebClient on a worker thread and reads the current application's upgrade flag. If
 * an update is required, it sets the play status, flags the main window's view model on the WPF
 * dispatcher and shows a tray notification. StartPeriodicCheck and Stop share one timer field
 * under a lock. Dispose calls Stop and then marks the instance disposed, so a later
 * StartPeriodicCheck throws.
 */
using Talritra.Interfaces;
using Most.Common.Enums.States;
using Most.Common.Services.AutoupdateServise;
using Most.Common.Services.TrayService;
using Most.UI.View;
using Most.Common.Services.UpdateCoordinator;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Talritra.Application;
using Talritra.Helpers;

namespace Most.UI.Services {

    /// <summary>
    /// Реализует UI-часть проверки обновлений приложения МОСТ.
    /// Делегирует предоставление данных и статуса соответствующим менеджерам,
    /// управляет таймером и взаимодействует с UI через диспетчер и сервисы.
    /// </summary>
    public class ApplicationAutoUpdateService : IApplicationAutoUpdateService {
      
        /// <summary>
        /// Null while no periodic check is running; it is created only in StartPeriodicCheck and
        /// cleared only in Stop, both under _lock.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Set only by Dispose; StartPeriodicCheck reads it before taking the lock, while Stop
        /// never looks at it.
        /// </summary>
        private bool _disposed;

        private readonly ILogger _logger;
        private readonly CurrentApplication _currentApp;
        private readonly ModUpdateDataProvider.IStatusManager _statusManager;
        private readonly ITrayService _trayService;
        private readonly IUpdateCoordinator _updateCoordinator;
        /// <summary>
        /// Guards _timer so that two concurrent StartPeriodicCheck calls cannot both see null and
        /// create two timers.
        /// </summary>
        private readonly object _lock = new object();


        /// <summary>
        /// All five dependencies are required; a null for any of them throws ArgumentNullException
        /// naming that parameter.
        /// </summary>
        public ApplicationAutoUpdateService(
            CurrentApplication currentApp,
            ILogger logger,
            ModUpdateDataProvider.IStatusManager statusManager,
            ITrayService trayService,
            IUpdateCoordinator updateCoordinator) {
            this._currentApp = currentApp ?? throw new ArgumentNullException(nameof(currentApp));
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this._statusManager = statusManager ?? throw new ArgumentNullException(nameof(statusManager));
            this._trayService = trayService ?? throw new ArgumentNullException(nameof(trayService));
            this._updateCoordinator = updateCoordinator ?? throw new ArgumentNullException(nameof(updateCoordinator));
        }

        /// <summary>
        /// Запускает периодическую проверку обновлений приложения.
        /// </summary>
        /// <param name="checkInterval">Интервал проверки.</param>
        public void StartPeriodicCheck(TimeSpan checkInterval) {
            if ( _disposed ) throw new ObjectDisposedException(nameof(ApplicationAutoUpdateService));

            lock ( _lock ) {
                // A second start while a timer exists only logs and returns, and the new interval
                // is ignored; call Stop first to change the interval.
                if ( _timer != null ) {
                    _logger.Log("Периодическая проверка обновлений приложения уже запущена.");
                    return;
                }

                // The due time equals the period, so the first check comes one full interval after
                // start, not at once. For example, a 6-hour span gives 21,600,000 ms for both
                // values, and fractional milliseconds are truncated by the cast to long.
                _timer = new Timer(TriggerUpdateCheck, null, (long) checkInterval.TotalMilliseconds, (long) checkInterval.TotalMilliseconds);
                // The interval is logged in hours, so a 30-minute span appears as 0.5.
                _logger.Log($"Периодическая проверка обновлений приложения запущена с интервалом {checkInterval.TotalHours} часов.");
            }
        }

        /// <summary>
        /// Останавливает периодическую проверку обновлений приложения.
        /// </summary>
        public void Stop() {
            lock ( _lock ) {
                // Timer.Dispose does not wait for a callback that is already running on a pool
                // thread, so one more TriggerUpdateCheck can still occur just after Stop.
                _timer?.Dispose();
                _timer = null;
                _logger.Log("Периодическая проверка обновлений приложения остановлена.");
            }
        }

        /// <summary>
        /// Обрабатывает событие таймера, регистрируя задачу проверки обновлений.
        /// </summary>
        private void TriggerUpdateCheck(object _) {
            // Runs on a thread-pool thread at each tick. It does not check anything itself: it
            // hands the check to the coordinator under the fixed id "AppUpdate", with normal
            // priority and a 3000 ms delay.
            _updateCoordinator.RegisterUpdateTask(new UpdateTask(
                taskId: "AppUpdate",
                priority: UpdatePriority.Normal,
                updateFunction: CheckForUpdatesInternalAsync,
                delayMs: 3000 // Задержка 3 секунды
            ));
        }

        /// <summary>
        /// Внутренняя логика проверки обновлений приложения, выполняемая в задаче.
        /// </summary>
        private async Task CheckForUpdatesInternalAsync(CancellationToken token) {
            // No exception leaves this method. Cancellation and every other failure are caught
            // below and logged, so the coordinator never sees an error from it.
            try {
                token.ThrowIfCancellationRequested();

                // Проверяем обновления 
             bool hasUpdate = await Task.Run(() => {
                    try {
                        // The WebClient lives only for this load and is disposed when the using
                        // block ends, even if loading throws.
                        using ( var c = new WebClient() ) {
                            Web.Host.Apply(Web.Host.Root.Load(c));
                            var iversion = _currentApp.Executable.Version;
                            var urequirednew = _currentApp.Upgrade.Version;
                            var dRequired = _currentApp.Upgrade.IsRequired;
                            // hasUpdate is exactly the upgrade's IsRequired flag; the version
                            // values read above do not change the result.
                            return dRequired;
                        }

                    } catch ( Exception ex ) {
                        // Network or parsing failures inside the worker are logged and turned into
                        // "no update", so they never reach the outer handlers.
                        _logger.Log($"Ошибка при проверке обновлений: {ex.Message}");
                        return false;
                    }
                }, token);
                // Catches a cancellation that arrived while the worker ran; the worker's own
                // result has already been returned by then.
                token.ThrowIfCancellationRequested();

                if ( hasUpdate ) {
                    _logger.Log($"Обнаружено обновление до версии {_currentApp.Upgrade.Version}");
                    // Awaited with the same token before any UI work, so a cancellation at this
                    // point skips both the view-model flag and the tray notification.
                    await _statusManager.SetPlayStatusAsync(ClientPlayStatus.UPDATEMOST, token);

                    // The view-model properties may only be set on the UI thread, so they are
                    // marshalled at Background priority. If the main window is not a
                    // MainWindowView or has no view model, this step is skipped silently, but the
                    // tray notification below is still shown.
                    await Application.Current.Dispatcher.InvokeAsync(() => {
                            if ( Application.Current?.MainWindow is MainWindowView mainWindow && mainWindow.MainViewModel != null ) {
                                mainWindow.MainViewModel.IsAppUpdateAvailable = true;
                                mainWindow.MainViewModel.AppUpdateVersion = _currentApp.Upgrade.Version;
                            }
                        },
                        DispatcherPriority.Background);

                    // Показываем tray notification
                    _trayService.ShowNotification(
                        "Доступно обновление МОСТ",
                        $"Доступна новая версия {_currentApp.Upgrade.Version}. Нажмите кнопку для обновления.",
                        System.Windows.Forms.ToolTipIcon.Info
                        , true, 2000
                        );
                } else {
                    _logger.Log("Обновления приложения не обнаружены.");
                }
            } catch ( OperationCanceledException ) {
                // Reached from the explicit token checks and from Task.Run or SetPlayStatusAsync
                // honouring the token.
                _logger.Log("Проверка обновлений приложения отменена.");
            } catch ( Exception ex ) {
                _logger.Log($"Критическая ошибка в проверке обновлений: {ex.Message}");
            }
        }


        /// <summary>
        /// A second call returns at once. Stop runs before the flag is set, so the timer is already
        /// gone when _disposed becomes true.
        /// </summary>
        public void Dispose() {
            if ( _disposed ) return;

            Stop();
            _disposed = true;
        }
    }
}
