using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Most.Common.Services.AutoupdateServise;
using Transactions = Most.Configuration.Model.Raw.Transactions;

namespace Most.UI.Services.AutoUpdateService
{
    /// <summary>
    /// Runs the mod update cycle of the data provider: check, load the local configurations,
    /// download and install, then the post-install wait. Runs on demand and every interval while
    /// started; one cycle at a time.
    /// </summary>
    public class ModAutoUpdateService : IModAutoUpdateService, IDisposable
    {
        private readonly IModUpdateDataProvider _dataProvider;
        private readonly IModUpdateLogger _logger;
        private readonly int _updateIntervalMs;
        private readonly object _lock = new object();
        private readonly SemaphoreSlim _cycleGate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Non-null while periodic checks run; created and cleared under _lock.
        /// </summary>
        private Timer _timer;
        private CancellationTokenSource _cts = new CancellationTokenSource();

        public event EventHandler UpdatesInstalled;

        public ModAutoUpdateService(IModUpdateDataProvider dataProvider, IModUpdateLogger logger, int updateIntervalMs)
        {
            _dataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _updateIntervalMs = updateIntervalMs;
        }

        public void RunUpdateCheck(bool isManualCheck = false)
        {
            CancellationToken token;
            lock (_lock)
            {
                token = _cts.Token;
            }

            // Fire and forget: RunUpdateCycleAsync logs its own errors.
            _ = RunUpdateCycleAsync(isManualCheck, token);
        }

        /// <summary>
        /// The first check runs one interval after the start. Starting again while running changes
        /// nothing, so MainView and the main window view model may both start it.
        /// </summary>
        public void StartAutoUpdates()
        {
            lock (_lock)
            {
                if (_timer != null)
                {
                    _logger.Log("Автообновление модификаций уже запущено.");
                    return;
                }

                if (_cts.IsCancellationRequested)
                {
                    _cts.Dispose();
                    _cts = new CancellationTokenSource();
                }

                _timer = new Timer(_ => RunUpdateCheck(false), null, _updateIntervalMs, _updateIntervalMs);
                _logger.Log($"Автообновление модификаций запущено, интервал {_updateIntervalMs} мс.");
            }
        }

        /// <summary>
        /// Stops the timer and cancels a cycle in progress.
        /// </summary>
        public void StopAutoUpdates()
        {
            lock (_lock)
            {
                if (_timer == null)
                {
                    return;
                }

                _timer.Dispose();
                _timer = null;
                _cts.Cancel();
                _logger.Log("Автообновление модификаций остановлено.");
            }
        }

        /// <summary>
        /// One update cycle. Returns true when updates were installed. A cycle asked for while
        /// another runs is skipped; a running game client skips it too, since files in use cannot
        /// be replaced.
        /// </summary>
        public async Task<bool> RunUpdateCycleAsync(bool isManualCheck, CancellationToken cancellationToken)
        {
            if (!await _cycleGate.WaitAsync(0, cancellationToken).ConfigureAwait(false))
            {
                _logger.Log("Проверка обновлений уже выполняется, пропускаем.");
                return false;
            }

            try
            {
                _logger.Log(isManualCheck ? "Ручная проверка обновлений модификаций." : "Плановая проверка обновлений модификаций.");

                if (await _dataProvider.IsClientRunningAsync(cancellationToken).ConfigureAwait(false))
                {
                    _logger.Log("Клиент игры запущен, обновление отложено.");
                    if (isManualCheck)
                    {
                        await _dataProvider.ShowNotificationAsync("МОСТ", "Закройте игру, чтобы обновить модификации").ConfigureAwait(false);
                    }
                    return false;
                }

                var updates = await _dataProvider.CheckForAllUpdatesAsync(cancellationToken).ConfigureAwait(false);
                if (updates == null || updates.Count == 0)
                {
                    _logger.Log("Обновления модификаций не найдены.");
                    if (isManualCheck)
                    {
                        await _dataProvider.ShowNotificationAsync("МОСТ", "Обновлений не найдено").ConfigureAwait(false);
                    }
                    return false;
                }

                _logger.Log($"Найдено обновлений: {updates.Count}.");
                var localConfigurations = await _dataProvider.LoadLocalConfigurationsAsync(cancellationToken).ConfigureAwait(false);
                var isIntra = updates.OfType<Transactions>().Any();

                var installed = await _dataProvider.DownloadAndInstallUpdatesAsync(localConfigurations, updates, cancellationToken, isIntra).ConfigureAwait(false);
                if (!installed)
                {
                    _logger.Log("Обновления не установлены.");
                    return false;
                }

                await _dataProvider.ProcessPostUpdateInstallationAsync(cancellationToken).ConfigureAwait(false);
                _logger.Log("Обновления модификаций установлены.");
                await _dataProvider.ShowNotificationAsync("МОСТ", "Модификации обновлены").ConfigureAwait(false);
                UpdatesInstalled?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                _logger.Log("Проверка обновлений модификаций отменена.");
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Ошибка цикла обновления модификаций: {ex.Message}");
                return false;
            }
            finally
            {
                _cycleGate.Release();
            }
        }

        public void Dispose()
        {
            StopAutoUpdates();
            _cts.Dispose();
            _cycleGate.Dispose();
        }
    }
}
