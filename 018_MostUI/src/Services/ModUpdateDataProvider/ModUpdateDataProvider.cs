/*
 * Checks for three kinds of update and applies them: a newer modification version on the server
 * (inter-version), new transactions for the current local version (intra-version), and a newer
 * application. CheckForAllUpdatesAsync runs these checks in order and returns a mixed list of
 * signal objects and Transactions. DownloadAndInstallUpdatesAsync later sorts that list by runtime
 * type and hands each kind to the update process manager or the status manager. In between, the
 * client play status is derived by comparing the highest local mod version with the installed
 * client version. The network probes save the static RootWeb.PreferredVersion and assign it back
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Talritra.Application;
using Most.Common.Enums.States;
using Most.Common.Services.AutoupdateServise;
using Most.Common.Services.TrayService;
using static Most.Background.Application.Model;
using Most.Background.Configurations;
using Configurations = Most.Configuration.Model.Configurations;
using Transactions = Most.Configuration.Model.Raw.Transactions;
using Most.UI.Handlers.Clients;
using RootWeb = Most.Web.Host.Root;
using Host = Most.Web.Host;

namespace Most.UI.Services.ModUpdateDataProvider
{
    public class ModUpdateDataProvider : IModUpdateDataProvider
    {
        private readonly ITrayService _trayService;
        private readonly IModUpdateDataProviderLogger _logger;
        private readonly Func<KillClient> _killClientFactory;
        private readonly IStatusManager _statusManager;
        private readonly IVersionChecker _versionChecker;
        private readonly IUpdateProcessManager _updateProcessManager;
        private readonly IClientChecker _clientChecker;

        /// <summary>
        /// Only the kill-client factory gets a default; every other parameter, though optional in
        /// the signature, throws ArgumentNullException when left null.
        /// </summary>
        public ModUpdateDataProvider(
            ITrayService trayService,
            IModUpdateDataProviderLogger logger,
            Func<KillClient> killClientFactory = null,
            IStatusManager statusManager = null,
            IVersionChecker versionChecker = null,
            IUpdateProcessManager updateProcessManager = null,
            IClientChecker clientChecker = null)
        {
            _trayService = trayService ?? throw new ArgumentNullException(nameof(trayService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _killClientFactory = killClientFactory ?? (() => new KillClient());
            _statusManager = statusManager ?? throw new ArgumentNullException(nameof(statusManager));
            _versionChecker = versionChecker ?? throw new ArgumentNullException(nameof(versionChecker));
            _updateProcessManager = updateProcessManager ?? throw new ArgumentNullException(nameof(updateProcessManager));
            _clientChecker = clientChecker ?? throw new ArgumentNullException(nameof(clientChecker));
        }

        /// <summary>
        /// The result can hold ConfigurationVersionUpdateSignal, Transactions and
        /// ApplicationUpdateSignal items. The inner checks catch all their own exceptions,
        /// cancellation included, and return empty or null, so the outer catches mostly see
        /// failures raised outside them.
        /// </summary>
        public async Task<List<object>> CheckForAllUpdatesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            List<object> allUpdates = new List<object>();

            try
            {
                _logger.Log("=== НАЧАЛО ПРОВЕРКИ ОБНОВЛЕНИЙ ===");
                
                _logger.Log("ШАГ 1: Проверка межверсионных обновлений");
                // A non-empty result ends the method here: the intra-version, status and
                // application checks are all skipped, and the caller gets only the inter-version
                // signal.
                List<object> interVersionUpdates = await CheckInterVersionUpdatesAsync(cancellationToken);
                if (interVersionUpdates.Any())
                {
                    _logger.Log($"Найдено {interVersionUpdates.Count} межверсионных обновлений. Прерываем дальнейшую проверку.");
                    allUpdates.AddRange(interVersionUpdates);
                    return allUpdates;
                }
                else
                {
                    _logger.Log("Межверсионные обновления не найдены.");
                }

                _logger.Log("ШАГ 2: Проверка внутриверсионных обновлений");
                List<object> intraVersionUpdates = await CheckIntraVersionUpdatesAsync(cancellationToken);
                if (intraVersionUpdates.Any())
                {
                    allUpdates.AddRange(intraVersionUpdates);
                }
                else
                {
                    _logger.Log("Внутриверсионные обновления не найдены.");
                }

                _logger.Log("ШАГ 3: Проверка версии клиента и статуса");
                // Runs whether or not transactions were found; it returns nothing and logs its own
                // failures instead of throwing.
                await CheckAndSetClientStatusAsync(cancellationToken);

                _logger.Log("ШАГ 4: Проверка обновлений приложения");
                ApplicationUpdateSignal appUpdate = await CheckApplicationUpdatesAsync(cancellationToken);
                if (appUpdate != null)
                {
                    allUpdates.Add(appUpdate);
                    _logger.Log($"Найдено обновление приложения: {appUpdate.NewVersion}");
                }
                else
                {
                    _logger.Log("Обновления приложения не найдены.");
                }

                _logger.Log("=== ПРОВЕРКА ЗАВЕРШЕНА ===");
                return allUpdates;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                _logger.Log("Проверка обновлений отменена внешним токеном.");
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Ошибка при проверке обновлений: {ex.Message}");
                throw new Exception("Ошибка при проверке обновлений", ex);
            }
        }

        /// <summary>
        /// Compares the highest valid local and remote mod versions, and a negative comparison is
        /// taken to mean the local copy is older. Example: local max "1.2" and remote max "1.3"
        /// yield one signal carrying "1.3". Missing data, an empty maximum or any exception
        /// produces an empty list instead of an error.
        /// </summary>
        private async Task<List<object>> CheckInterVersionUpdatesAsync(CancellationToken cancellationToken)
        {
            var updates = new List<object>();
            
            try
            {
                _logger.Log("Получение локальных версий модификаций...");
                var localVersions = _versionChecker.FindAllLocalVersions();
                if (localVersions == null || localVersions.Count == 0)
                {
                    _logger.LogError("Не удалось найти локальные версии.");
                    return updates;
                }
                
                string maxLocalModsVersion = _versionChecker.GetMaxValidVersion(localVersions);
                if (string.IsNullOrEmpty(maxLocalModsVersion))
                {
                    _logger.LogError("Не удалось определить максимальную локальную версию модификаций.");
                    return updates;
                }
                _logger.Log($"Максимальная локальная версия модификаций: {maxLocalModsVersion}");

                var remoteVersions = await _versionChecker.FindAllRemoteVersionsAsync(cancellationToken);
                if (remoteVersions == null || remoteVersions.Count == 0)
                {
                    _logger.LogError("Не удалось получить remote версии.");
                    return updates;
                }

                string maxRemoteModsVersion = _versionChecker.GetMaxValidVersion(remoteVersions);
                if (string.IsNullOrEmpty(maxRemoteModsVersion))
                {
                    _logger.LogError("Не удалось определить максимальную remote версию модификаций.");
                    return updates;
                }
                _logger.Log($"Максимальная remote версия модификаций: {maxRemoteModsVersion}");

                // Local minus remote order: only a negative result creates a signal, and a newer
                // local or an equal version only logs.
                int comparison = _versionChecker.CompareVersions(maxLocalModsVersion, maxRemoteModsVersion);

                if (comparison < 0)
                {
                    _logger.Log($"Найдено межверсионное обновление: {maxLocalModsVersion} -> {maxRemoteModsVersion}");
                    updates.Add(new ConfigurationVersionUpdateSignal(maxRemoteModsVersion));
                }
                else if (comparison > 0)
                {
                    _logger.Log($"Локальная версия модификаций ({maxLocalModsVersion}) новее remote ({maxRemoteModsVersion}).");
                }
                else
                {
                    _logger.Log("Версии модификаций актуальны.");
                }

                return updates;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Ошибка при проверке межверсионных обновлений: {ex.Message}");
                return updates;
            }
        }

        /// <summary>
        /// Compares the highest local mod version with the installed client version. A lower local
        /// version gives NoSuitable, a higher one gives Obsolete, and equal versions give Play.
        /// Example: local "1.2" against client "1.3" gives a negative comparison and so NoSuitable.
        /// Every failure, cancellation included, is logged and swallowed.
        /// </summary>
        public async Task CheckAndSetClientStatusAsync(CancellationToken cancellationToken)
        {
            try
            {
                _logger.Log("Получение версии установленного клиента...");
                
                string installedClientVersion = await _versionChecker.GetInstalledClientVersionAsync();
                
                if (string.IsNullOrEmpty(installedClientVersion))
                {
                    _logger.LogError("Не удалось получить версию установленного клиента.");
                    return;
                }
                
                _logger.Log($"Версия установленного клиента: {installedClientVersion}");

                _logger.Log("Получение локальных версий модификаций...");
                var localVersions = _versionChecker.FindAllLocalVersions();
                if (localVersions == null || localVersions.Count == 0)
                {
                    _logger.LogError("Не удалось найти локальные версии.");
                    return;
                }

                string maxLocalModsVersion = _versionChecker.GetMaxValidVersion(localVersions);
                if (string.IsNullOrEmpty(maxLocalModsVersion))
                {
                    _logger.LogError("Не удалось определить максимальную локальную версию модификаций.");
                    return;
                }
                _logger.Log($"Максимальная локальная версия модификаций: {maxLocalModsVersion}");

                // The current status is read first so that an unchanged status is not written
                // again.
                ClientPlayStatus currentPlayStatus = await _statusManager.GetPlayStatusAsync(cancellationToken);

                int comparison = _versionChecker.CompareVersions(maxLocalModsVersion, installedClientVersion);
                ClientPlayStatus newStatus;

                if (comparison < 0)
                {
                    newStatus = ClientPlayStatus.NoSuitable;
                    _logger.Log($"Версия клиента ({installedClientVersion}) новее требуемой ({maxLocalModsVersion}). Статус: NoSuitable");
                }
                else if (comparison > 0)
                {
                    newStatus = ClientPlayStatus.Obsolete;
                    _logger.Log($"Версия клиента ({installedClientVersion}) устарела ({maxLocalModsVersion}). Статус: Obsolete");
                }
                else
                {
                    newStatus = ClientPlayStatus.Play;
                    _logger.Log($"Версии клиента и модификаций совпадают. Статус: Play");
                }

                if (currentPlayStatus != newStatus)
                {
                    await _statusManager.SetPlayStatusAsync(newStatus, cancellationToken);
                    _logger.Log($"Статус МОСТа изменен: {currentPlayStatus} -> {newStatus}");
                }
                else
                {
                    _logger.Log($"Смена статуса МОСТа не требуется: {currentPlayStatus}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Ошибка при проверке статуса клиента: {ex.Message}");
            }
        }

        /// <summary>
        /// Local versions go straight to GetMaxValidVersion without the null or empty check used
        /// elsewhere; an empty maximum or any exception yields an empty list.
        /// </summary>
        private async Task<List<object>> CheckIntraVersionUpdatesAsync(CancellationToken cancellationToken)
        {
            List<object> updates = new List<object>();
            
            try
            {
                _logger.Log("Получение текущей версии модификаций для проверки внутриверсионных обновлений...");
                var localVersions = _versionChecker.FindAllLocalVersions();
                string currentModificationVersion = _versionChecker.GetMaxValidVersion(localVersions);
                
                if (string.IsNullOrEmpty(currentModificationVersion))
                {
                    _logger.LogError("Не удалось определить текущую версию модификаций.");
                    return updates;
                }

                _logger.Log($"Проверка внутриверсионных обновлений для версии: {currentModificationVersion}");

                List<Transactions> intraVersionUpdates = await CheckIntraVersionUpdatesForVersionAsync(currentModificationVersion, cancellationToken);
                if (intraVersionUpdates != null && intraVersionUpdates.Count > 0)
                {
                    // Transactions are stored as plain objects so DownloadAndInstallUpdatesAsync
                    // can pick them out again with OfType<Transactions>.
                    updates.AddRange(intraVersionUpdates.Cast<object>());
                }

                return updates;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Ошибка при проверке внутриверсионных обновлений: {ex.Message}");
                return updates;
            }
        }

        /// <summary>
        /// Points RootWeb.PreferredVersion at the given version while the web Configurations and
        /// Transactions are loaded, then assigns the saved value back on both success and failure.
        /// Returns null when no configurations come back or on any error.
        /// </summary>
        private async Task<List<Transactions>> CheckIntraVersionUpdatesForVersionAsync(string version, CancellationToken cancellationToken)
        {
            string originalPreferredVersion = null;
            try
            {
                originalPreferredVersion = RootWeb.PreferredVersion;
                // The property is static, so any other code reading it during the load sees the
                // temporary version.
                RootWeb.PreferredVersion = version;
                _logger.Log($"Web.Host.Root.PreferredVersion временно установлен в {version}");

                // The blocking WebClient calls run on a thread-pool thread. The token is checked
                // once before loading starts and cannot interrupt a download already running.
                var intraVersionUpdates = await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    using (var client = new WebClient())
                    {
                        var configurations = Most.Web.Configurations.Load(client);
                        if (configurations == null || configurations.Count == 0)
                        {
                            _logger.Log($"Конфигурации для версии {version} не найдены или пусты.");
                            return null;
                        }
                        return Most.Web.Transactions.Load(client, configurations);
                    }
                }, cancellationToken).ConfigureAwait(false);

                // Both branches assign the saved value, null included, and differ only in what
                // they log.
                if (originalPreferredVersion != null)
                {
                    RootWeb.PreferredVersion = originalPreferredVersion;
                    _logger.Log($"Web.Host.Root.PreferredVersion восстановлен в {originalPreferredVersion}");
                }
                else
                {
                    RootWeb.PreferredVersion = null;
                    _logger.Log($"Web.Host.Root.PreferredVersion восстановлен в null");
                }

                if (intraVersionUpdates != null && intraVersionUpdates.Count > 0)
                {
                    _logger.Log($"Для версии {version} найдено {intraVersionUpdates.Count} транзакций");
                }
                else
                {
                    _logger.Log($"Для версии {version} обновлений не найдено");
                }

                return intraVersionUpdates;
            }
            catch (Exception ex)
            {
                // Cancellation also lands here, so a cancelled intra-version check shows up to
                // callers as "no updates".
                _logger.LogError($"Ошибка при проверке обновлений для версии {version}: {ex.Message}");
                if (originalPreferredVersion != null)
                {
                    RootWeb.PreferredVersion = originalPreferredVersion;
                    _logger.Log($"Web.Host.Root.PreferredVersion восстановлен в {originalPreferredVersion} (в блоке catch)");
                }
                else
                {
                    RootWeb.PreferredVersion = null;
                    _logger.Log($"Web.Host.Root.PreferredVersion восстановлен в null (в блоке catch)");
                }
                return null;
            }
        }

        /// <summary>
        /// Runs the tray notification on the WPF application dispatcher. Any failure there,
        /// including a missing Application.Current, is logged and not thrown.
        /// </summary>
        public async Task ShowNotificationAsync(string title, string message)
        {
            try
            {
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    _trayService.ShowNotification(title, message, ToolTipIcon.Info, false, 2000);
                });
            }
            catch (Exception ex)
            {
                _logger.LogError($"Ошибка при показе уведомления: {ex.Message}");
            }
        }

        /// <summary>
        /// Turns the event-based ObservableLoader into a Task: the Completed handler maps an error,
        /// a cancellation or success onto the TaskCompletionSource. Subscribing before Run means a
        /// completion raised synchronously inside Run is still captured. Because every setter is a
        /// Try call, the first outcome wins, and cancelling the token ends the wait without
        /// stopping the loader.
        /// </summary>
        public async Task<Configurations> LoadLocalConfigurationsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();

            var loader = new ObservableLoader();
            var model = new Background.Configurations.Model();
            var completionSource = new TaskCompletionSource<Configurations>();

            // Регистрируем отмену
            cancellationToken.Register(() => completionSource.TrySetCanceled(cancellationToken));

            // Подписываемся на событие завершения
            loader.Completed += ((s, e) =>
            {
                if (e.Error != null)
                {
                    completionSource.TrySetException(e.Error);
                }
                else if (e.Cancelled)
                {
                    completionSource.TrySetCanceled();
                }
                else
                {
                    completionSource.TrySetResult(loader.Data);
                }
            });

            // Запускаем загрузку
            loader.Run(model);

            try
            {
                var result = await completionSource.Task.ConfigureAwait(false);
                _logger.Log("Загрузка локальных конфигураций завершена.");
                return result;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                _logger.Log("Загрузка конфигураций отменена.");
                throw;
            }
        }

        /// <summary>
        /// Only the version is mandatory; the download URL may be null.
        /// </summary>
        public class ApplicationUpdateSignal
        {
            public string NewVersion { get; set; }
            public string DownloadUrl { get; set; }
            public long Size { get; set; }
            public ApplicationUpdateSignal(string newVersion, string downloadUrl, long size)
            {
                NewVersion = newVersion ?? throw new ArgumentNullException(nameof(newVersion));
                DownloadUrl = downloadUrl;
                Size = size;
            }
        }

        public class ConfigurationVersionUpdateSignal
        {
            public string NewVersion { get; set; }
            public ConfigurationVersionUpdateSignal(string newVersion)
            {
                NewVersion = newVersion ?? throw new ArgumentNullException(nameof(newVersion));
            }
        }

        /// <summary>
        /// Loads root host data from the web and applies it, then asks the CurrentApplication
        /// service whether an upgrade is required. PreferredVersion is assigned back when no
        /// upgrade is needed or on error; when an upgrade is found, the method returns before that
        /// assignment.
        /// </summary>
        private async Task<ApplicationUpdateSignal> CheckApplicationUpdatesAsync(CancellationToken cancellationToken)
        {
            string originalPreferredVersion = null;
            try
            {
                _logger.Log("Проверка обновлений приложения.");

                originalPreferredVersion = RootWeb.PreferredVersion;
                await Task.Run(() =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    using (var client = new WebClient())
                    {
                        Host.Apply(RootWeb.Load(client));
                    }
                }, cancellationToken).ConfigureAwait(false);

                // Read only after the load finishes; a missing service or a missing Upgrade gives
                // no signal.
                var current = Talritra.ServiceLocator.GetService<CurrentApplication>();
                if (current?.Upgrade?.IsRequired == true)
                {
                    _logger.Log($"Найдено обновление приложения: {current.Upgrade.Version}");
                    return new ApplicationUpdateSignal(current.Upgrade.Version, current.Upgrade.Url, current.Upgrade.Size);
                }

                _logger.Log("Обновление приложения не требуется.");
                if (originalPreferredVersion != null)
                {
                    RootWeb.PreferredVersion = originalPreferredVersion;
                    _logger.Log($"Web.Host.Root.PreferredVersion восстановлен в {originalPreferredVersion} после проверки приложения");
                }
                else
                {
                    RootWeb.PreferredVersion = null;
                    _logger.Log($"Web.Host.Root.PreferredVersion восстановлен в null после проверки приложения");
                }
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Ошибка при проверке обновлений приложения: {ex.Message}");
                if (originalPreferredVersion != null)
                {
                    RootWeb.PreferredVersion = originalPreferredVersion;
                    _logger.Log($"Web.Host.Root.PreferredVersion восстановлен в {originalPreferredVersion} (в блоке catch проверки приложения)");
                }
                else
                {
                    RootWeb.PreferredVersion = null;
                    _logger.Log($"Web.Host.Root.PreferredVersion восстановлен в null (в блоке catch проверки приложения)");
                }
                return null;
            }
        }

        /// <summary>
        /// Dispatches the list from CheckForAllUpdatesAsync by type. Inter-version signals go to
        /// PerformInterVersionUpdateAsync, and Transactions go to PerformIntraVersionUpdateAsync
        /// followed by a status refresh. An application signal sets the Upgrade state, and objects
        /// of other types are ignored. Example: [t1, t2, appSignal] applies both transactions and
        /// then the app signal. isIntra only changes the count that is logged.
        /// </summary>
        public async Task<bool> DownloadAndInstallUpdatesAsync(object localConfigurations, List<object> remoteUpdates, CancellationToken cancellationToken = default(CancellationToken), bool isIntra = false)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Required even when only an application update is present. It is cast to
            // Configurations only on the intra-version path, where another type throws
            // InvalidCastException.
            if (localConfigurations == null) throw new ArgumentNullException(nameof(localConfigurations));
            if (remoteUpdates == null || remoteUpdates.Count == 0)
            {
                _logger.Log("Обновления не требуются.");
                return false;
            }

            var anyActionTaken = false;

            var appUpdates = remoteUpdates.OfType<ApplicationUpdateSignal>().ToList();
            var configVersionUpdates = remoteUpdates.OfType<ConfigurationVersionUpdateSignal>().ToList();
            var intraVersionUpdates = remoteUpdates.OfType<Transactions>().ToList();

            _logger.Log("Обработка изменений для: " +
                        $"{appUpdates.Count} приложеня, " +
                        $"{configVersionUpdates.Count} версии модификаций, " +
                        $"{(isIntra ? intraVersionUpdates.Count : 0)} модификаций");

            // Both the inter and intra paths run if a list holds both kinds;
            // CheckForAllUpdatesAsync itself never returns both.
            if (configVersionUpdates.Any())
            {
                _logger.Log("Проверяем межверсионное обновление...");
                // The compound |= always runs the awaited call and keeps true once any step has
                // reported action.
                anyActionTaken |= await _updateProcessManager.PerformInterVersionUpdateAsync(cancellationToken);
            }

            if (intraVersionUpdates.Any())
            {
                _logger.Log("Проверяем внутриверсионное обновление...");
                anyActionTaken |= await _updateProcessManager.PerformIntraVersionUpdateAsync((Configurations)localConfigurations, intraVersionUpdates, cancellationToken);
                // Status is refreshed after transactions are applied, since the local mod version
                // it compares may have changed.
                await CheckAndSetClientStatusAsync(cancellationToken);
            }

            if (appUpdates.Any())
            {
                _logger.Log("Проверяем обновление приложения...");
                // Only the first application signal is used, and the tray notice is shown even
                // when setting the state failed.
                anyActionTaken |= await ProcessApplicationUpdatesAsync(appUpdates.First(), cancellationToken);
                _trayService.ShowNotification("МОСТ", "Найдено обновление приложения МОСТ", System.Windows.Forms.ToolTipIcon.Info, true, 2000);
            }

            _logger.Log("Процесс обновления завершен. " + (anyActionTaken ? "Обновлено." : "Не обновлено."));
            return anyActionTaken;
        }

        /// <summary>
        /// Only sets the application state to Upgrade; true means the state was set, not that an
        /// upgrade ran. Failures, including cancellation, return false.
        /// </summary>
        private async Task<bool> ProcessApplicationUpdatesAsync(ApplicationUpdateSignal appUpdate, CancellationToken cancellationToken)
        {
            try
            {
                _logger.Log($"Обработка обновления приложения до версии {appUpdate.NewVersion}.");
                await _statusManager.SetApplicationStatusAsync(States.Upgrade, cancellationToken);
                _logger.Log("Состояние приложения установлено в Upgrade для запуска обновления.");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Ошибка при запуске обновления приложения: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Plain pass-through to the client checker.
        /// </summary>
        public async Task<bool> IsClientRunningAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return await _clientChecker.IsClientRunningAsync(cancellationToken);
        }

        /// <summary>
        /// Plain pass-through to the update process manager; exceptions propagate to the caller.
        /// </summary>
        public async Task ProcessPostUpdateInstallationAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            await _updateProcessManager.PerformPostUpdateInstallationAsync(cancellationToken);
        }
    }
}
