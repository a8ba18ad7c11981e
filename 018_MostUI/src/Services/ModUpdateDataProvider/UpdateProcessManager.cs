/*
 * Runs three update workflows by driving the UI state machines through IStatusManager and polling
 * until each one reaches the expected state; every wait is capped at 120 seconds. The
 * inter-version path first records the active client's path and selected modification names. It
 * then runs a configuration update, rebuilds the client list from freshly detected game paths,
 * re-selects the recorded modifications that are still enabled, and reinstalls modifications. The
 * intra-version path generates update transactions and runs an ObservableUpdater to completion
 * through a TaskCompletionSource, then rechecks the application and reinstalls modifications. Both
 * paths refuse to start while IClientChecker reports a running client. The post-install step only
 * watches for a Changed modification state and logs the outcome.
 */
using Most.Common.Services.AutoupdateServise;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using States = Most.Background.Application.Model.States;

namespace Most.UI.Services.ModUpdateDataProvider
{
    // Класс для управления процессами обновления (межверсионным, внутри-версионным и пост-установкой)
    public class UpdateProcessManager : IUpdateProcessManager
    {
        /// <summary>
        /// Used both to set UI states and to poll them; every wait in this class goes through its
        /// WaitForStatusAsync.
        /// </summary>
        private readonly IStatusManager _statusManager;
        private readonly IClientChecker _clientChecker;
        private readonly IModUpdateDataProviderLogger _logger;

        public UpdateProcessManager(
            IStatusManager statusManager,
            IModUpdateDataProviderLogger logger,
            IClientChecker clientChecker)
        {
            // Every dependency is required; a null one throws ArgumentNullException at
            // construction.
            this._statusManager = statusManager ?? throw new ArgumentNullException(nameof(statusManager));
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this._clientChecker = clientChecker ?? throw new ArgumentNullException(nameof(clientChecker));
        }

        public async Task<bool> PerformInterVersionUpdateAsync(CancellationToken cancellationToken)
        {
            // The running-client check comes before any state is touched, so a refusal leaves the
            // UI and the client list unchanged and returns false.
            if (await this._clientChecker.IsClientRunningAsync(cancellationToken))
            {
                this._logger.Log("Клиент запущен, невозможно выполнить межверсионное обновление.");
                return false;
            }
            this._logger.Log("Начинаем межверсионное обновление...");

            // Both stay null when there is no active client or it has no Selected collection. In
            // that case the client list is still rebuilt, but no selection is restored.
            HashSet<string> savedSelectedModNames = null;
            string savedClientPath = null;

            // Сохраняем выбранные модификации и путь текущего клиента (потоковый доступ UI)
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Context.MainView and Clients are used here without null checks, so both must
                // exist when this runs.
                var activeClient = Context.MainView.Clients.Active;
                if (activeClient?.Modifications?.Selected != null)
                {
                    // The names are copied into a new set, so the later rebuild of Clients.Model
                    // does not affect what gets restored; duplicate names collapse into one.
                    savedSelectedModNames = new HashSet<string>(activeClient.Modifications.Selected.Names);
                    savedClientPath = activeClient.Path;
                    this._logger.Log($"Сохранено {savedSelectedModNames.Count} выбранных модификаций.");
                }
            }, System.Windows.Threading.DispatcherPriority.Background);

            // Устанавливаем статус приложения на обновление
            await this._statusManager.SetApplicationStatusAsync(States.Check, cancellationToken);

            // Ждём когда конфигурации вернутся в состояние Done
            if (!await this._statusManager.WaitForStatusAsync(
                () => this._statusManager.GetConfigurationStatusAsync(cancellationToken),
                Background.Configurations.Model.States.Done,
                cancellationToken,
                timeoutMs: 120000,
                checkIntervalMs: 250))
            {
                // The first Done wait lets the configurations settle after the application is put
                // into Check, so that UpdateManual is requested only from Done. Each wait polls
                // every 250 ms for up to 120 s, and a timeout aborts the whole update with false.
                this._logger.LogError("Таймаут ожидания состояния Done для конфигураций.");
                return false;
            }

            // Обновляем конфигурации
            await this._statusManager.SetConfigurationStatusAsync(
                Background.Configurations.Model.States.UpdateManual, 
                cancellationToken
            );

            // Ждём завершения обновления конфигураций
            if (!await this._statusManager.WaitForStatusAsync(
                () => this._statusManager.GetConfigurationStatusAsync(cancellationToken),
                Background.Configurations.Model.States.Done,
                cancellationToken,
                timeoutMs: 120000,
                checkIntervalMs: 250))
            {
                this._logger.LogError("Таймаут ожидания состояния Done после обновления конфигураций.");
                return false;
            }

            // Обновляем Clients.Model (потоковый доступ UI)
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // When an active client exists and a path was recorded, the entry at that recorded
                // path is removed, even if it is not the active one. When no path was recorded,
                // the active entry itself is removed. With no active client, nothing is removed
                // before rediscovery.
                var clientsModel = Context.MainView.Clients.Model;
                var current = clientsModel.Active;

                if (current != null)
                {
                    if (!string.IsNullOrEmpty(savedClientPath))
                    {
                        var preexisting = clientsModel.Find(savedClientPath);
                        if (preexisting != null)
                        {
                            clientsModel.Remove(preexisting);
                        }
                    }
                    else
                    {
                        clientsModel.Remove(current);
                    }
                }
                
                // After Talritra.Game.Reset, every path in Talritra.Game.Paths is added to the
                // model. The third argument is true only for the path matching the recorded one,
                // compared case-insensitively, so a recorded path in lowercase still matches the
                // same path in mixed case.
                Talritra.Game.Reset();

                foreach (var path in Talritra.Game.Paths)
                {
                    Most.Engine.Factory.Model.Client.Add(
                        clientsModel, 
                        path, 
                        path.Equals(savedClientPath, StringComparison.InvariantCultureIgnoreCase)
                    );
                }

                this._logger.Log("Клиенты повторно обнаружены и Clients.Model обновлён.");
            }, System.Windows.Threading.DispatcherPriority.Background);

            // Восстанавливаем выбранные модификации
            if (savedSelectedModNames != null && savedSelectedModNames.Count > 0)
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // The client is looked up again by the recorded path because the model was
                    // rebuilt above. A client without a Configuration is handled as not found.
                    var restoredClient = Context.MainView.Clients.Model.Find(savedClientPath);
                    if (restoredClient != null && restoredClient.Configuration != null)
                    {
                        // The selection is cleared first, so the result holds only names that pass
                        // the check below and nothing left over from the rebuilt client.
                        restoredClient.Modifications.Selected.Clear();

                        foreach (var modName in savedSelectedModNames)
                        {
                            // A recorded name is kept only if the updated configuration still
                            // contains it and it is Enabled. Missing or disabled modifications are
                            // dropped without a log entry.
                            var modExists = restoredClient.Configuration.Find(modName)?.Enabled == true;
                            if (modExists)
                            {
                                try
                                {
                                    var modification = new Most.Modification.Model.Modification
                                    {
                                        Name = modName,
                                        Enabled = true,
                                        Package = Most.Engine.Factory.Model.Modifications.Files.Generate(
                                            restoredClient.Configuration.Path(
                                                restoredClient.Realm,
                                                modName
                                            ),
                                            restoredClient.Transactions
                                        ),
                                        Patch = Most.Engine.Factory.Model.Modifications.File.Generate(
                                            restoredClient.Configuration.Patch(
                                                restoredClient.Realm,
                                                modName
                                            ),
                                            restoredClient.Transactions
                                        )
                                    };
                                    restoredClient.Modifications.Selected.Add(modification);
                                }
                                catch (Exception ex)
                                {
                                    // A failure while building one modification is logged and
                                    // skipped, so the remaining names are still restored.
                                    this._logger.LogError($"Ошибка при восстановлении модификации '{modName}': {ex.Message}");
                                }
                            }
                        }

                        // The notifications and the read-only rebuild run once after all
                        // additions, so they reflect the complete restored set.
                        restoredClient.Modifications.Selected.NotifyContainerChanged();
                        restoredClient.NotifyModificationsUpdated();
                        Most.Engine.Factory.Model.Modifications.Selected.ReadOnly.Build(restoredClient);
                    }
                    else
                    {
                        this._logger.Log("Не удалось найти обновлённый клиент для восстановления выбора.");
                    }
                }, System.Windows.Threading.DispatcherPriority.Background);
            }

            // Обновляем модификации
            await this._statusManager.SetModificationStatusAsync(Background.Modifications.States.Install, cancellationToken);

            // Ждём завершения обновления модификаций
            if (!await this._statusManager.WaitForStatusAsync(
                () => this._statusManager.GetModificationStatusAsync(cancellationToken),
                Background.Modifications.States.Ready,
                cancellationToken,
                timeoutMs: 120000,
                checkIntervalMs: 250))
            {
                this._logger.LogError("Таймаут ожидания состояния Ready для модификаций.");
                return false;
            }

            this._logger.Log("Межверсионное обновление завершено успешно с сохранением выбора модификаций.");
            return true;
        }

        public async Task<bool> PerformIntraVersionUpdateAsync(
            Most.Configuration.Model.Configurations localConfig,
            System.Collections.Generic.List<Most.Configuration.Model.Raw.Transactions> intraVersionUpdates,
            CancellationToken cancellationToken)
        {
            this._logger.Log("Начинаем внутриверсионное обновление...");

            if (await this._clientChecker.IsClientRunningAsync(cancellationToken))
            {
                this._logger.Log("Клиент запущен, невозможно выполнить внутриверсионное обновление.");
                return false;
            }

            // Transactions come from the local configuration and the supplied update lists, and
            // the cancellation token is passed on to the generator.
            var updateTransactions = Most.Engine.Factory.Model.Update.Transactions.Generate(
                localConfig,
                intraVersionUpdates,
                cancellationToken
            );

            // An empty result returns false, the same value as a running client or a timeout, so
            // the result alone does not tell "nothing to do" from a failure.
            if (updateTransactions.Count == 0)
            {
                this._logger.Log("Внутриверсионные обновления не требуются.");
                return false;
            }
            
            this._logger.Log($"Найдено {updateTransactions.Count} транзакций для внутриверсионных обновлений.");
            
            // Устанавливаем обновления
            var tempConfig = new Background.Model();
            var updater = new Background.Configurations.ObservableUpdater();

            // Turns the updater's Completed event into an awaitable task: an error faults it, a
            // cancelled run cancels it, and success sets true.
            var completionSource = new TaskCompletionSource<bool>();

            // Cancelling the token cancels the task, so the await below throws instead of waiting
            // for the updater.
            cancellationToken.Register(() => completionSource.TrySetCanceled(cancellationToken));

            // The handler is attached before Run, so a completion raised during Run is still
            // caught. Because TrySet* is used, only the first of cancellation or completion takes
            // effect.
            updater.Completed += (s, e) =>
            {
                if (e.Error != null)
                    completionSource.TrySetException(e.Error);
                else if (e.Cancelled)
                    completionSource.TrySetCanceled();
                else
                    completionSource.TrySetResult(true);
            };

            updater.Run(localConfig, new Background.Configurations.Model(), tempConfig);

            // ConfigureAwait(false) lets the rest of the method run off the UI thread. UI access
            // stays on the dispatcher because every following step goes through IStatusManager. A
            // faulted or cancelled updater surfaces as an exception from this await.
            if (await completionSource.Task.ConfigureAwait(continueOnCapturedContext: false))
            {
                // Устанавливаем статус обновления
                await this._statusManager.SetApplicationStatusAsync(States.Check, cancellationToken);
                
                // Ждём завершения обновления
                if (!await this._statusManager.WaitForStatusAsync(
                    () => this._statusManager.GetApplicationStatusAsync(cancellationToken),
                    States.Done,
                    cancellationToken: cancellationToken,
                    timeoutMs: 120000,
                    checkIntervalMs: 250))
                {
                    // After the configuration update, the application is set to Check and must
                    // return to Done within 120 s before modifications are set to Install and
                    // awaited as Ready.
                    this._logger.LogError("Таймаут ожидания статуса Done для приложения");
                    return false;
                }

                // Обновляем модификации
                await this._statusManager.SetModificationStatusAsync(Background.Modifications.States.Install, cancellationToken);
                
                // Ждём пока модификации обновятся
                if (!await this._statusManager.WaitForStatusAsync(
                    () => this._statusManager.GetModificationStatusAsync(cancellationToken),
                    Background.Modifications.States.Ready,
                    cancellationToken: cancellationToken,
                    timeoutMs: 120000,
                    checkIntervalMs: 250))
                {
                    this._logger.LogError("Таймаут ожидания статуса Ready для модификаций");
                    return false;
                }
            }
            else
            {
                this._logger.Log("Установка внутриверсионных обновлений завершилась неудачно.");
            }

            this._logger.Log("Внутриверсионное обновление завершено.");
            return true;
        }

        public async Task PerformPostUpdateInstallationAsync(CancellationToken cancellationToken)
        {
            this._logger.Log("Выполняется пост-установка обновлений (ожидание Changed).");

            // Polls every 500 ms for up to 120 s for the modifications to report Changed. Either
            // outcome is only logged and nothing is returned, while cancellation throws.
            if (await this._statusManager.WaitForStatusAsync(
                () => this._statusManager.GetModificationStatusAsync(cancellationToken),
                Background.Modifications.States.Changed,
                cancellationToken,
                timeoutMs: 120000,
                checkIntervalMs: 500))
            {
                this._logger.Log("Обнаружен статус Changed после установки, возможно, требуется дополнительная обработка.");
            }
            else
            {
                this._logger.Log("Статус Changed не обнаружен после установки.");
            }
        }
    }
}
