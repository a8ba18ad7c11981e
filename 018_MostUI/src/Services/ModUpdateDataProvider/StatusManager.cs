/*
 * Reads and writes four UI-bound states by running each access on the WPF dispatcher at Background
 * priority, so callers on any thread can use them: application, configurations, the modifications
 * install view and the Play view model. Setters do nothing when any link in the Context.MainView
 * chain is null. Getters return the enum's default in that case. WaitForStatusAsync takes one of
 * these getters and polls it until the state matches a target or a timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Most.Common.Enums.States;
using Most.Common.Services.AutoupdateServise;
using Most.UI.View.Client;
using States = Most.Background.Application.Model.States;

namespace Most.UI.Services.ModUpdateDataProvider
{
    // Класс, управляющий статусами приложения, конфигураций, модификаций и Play ViewModel
    public class StatusManager : IStatusManager
    {
        private readonly IModUpdateDataProviderLogger _logger;

        public StatusManager(IModUpdateDataProviderLogger logger)
        {
            // A null logger fails at construction rather than on the first status change, since
            // every setter logs.
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task SetApplicationStatusAsync(States state, CancellationToken cancellationToken)
        {
            // InvokeAsync queues the lambda at Background priority, below input and rendering, and
            // the awaited task completes only after the assignment has run on the UI thread.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var mainView = Context.MainView;
                // If the main view or its Application part does not exist yet, the call returns
                // without setting or logging anything.
                if (mainView?.Application != null)
                {
                    mainView.Application.State = state;
                    this._logger.Log($"Состояние приложения установлено в {state}");
                }
            }, DispatcherPriority.Background);
        }

        public async Task SetConfigurationStatusAsync(Background.Configurations.Model.States state, CancellationToken cancellationToken)
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var mainView = Context.MainView;
                if (mainView?.Configurations != null)
                {
                    mainView.Configurations.State = state;
                    this._logger.Log($"Состояние конфигураций МОСТа установлено в {state}");
                }
            }, DispatcherPriority.Background);
        }

        public async Task SetModificationStatusAsync(Background.Modifications.States state, CancellationToken cancellationToken)
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var mainView = Context.MainView;
                // Any hop of this chain may be null; the state is written only when the whole
                // install view exists.
                if (mainView?.Modifications?.Handler?.Install?.View != null)
                {
                    mainView.Modifications.Handler.Install.View.State = state;
                    this._logger.Log($"Состояние модификаций установлено в {state}");
                }
            }, DispatcherPriority.Background);
        }

        public async Task SetPlayStatusAsync(ClientPlayStatus status, CancellationToken cancellationToken)
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var playView = Context.MainView?.Modifications?.Status?.Play;
                if (playView != null && playView.ViewModel != null)
                {
                    playView.ViewModel.Status = status;
                    this._logger.Log($"Состояние Play ViewModel установлено в {status}");
                }
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// When any link is null this yields default(States), which cannot be told apart from a
        /// stored state equal to that default.
        /// </summary>
        public async Task<States> GetApplicationStatusAsync(CancellationToken cancellationToken)
            => await Application.Current.Dispatcher.InvokeAsync(() 
                => Context.MainView?.Application?.State ?? default(States));

        public async Task<Background.Configurations.Model.States> GetConfigurationStatusAsync(CancellationToken cancellationToken)
            => await Application.Current.Dispatcher.InvokeAsync(() 
                => Context.MainView?.Configurations?.State ?? default(Background.Configurations.Model.States));

        public async Task<Background.Modifications.States> GetModificationStatusAsync(CancellationToken cancellationToken)
            => await Application.Current.Dispatcher.InvokeAsync(() 
                => Context.MainView?.Modifications?.Handler?.Install?.View?.State ?? default(Background.Modifications.States));

        public async Task<ClientPlayStatus> GetPlayStatusAsync(CancellationToken cancellationToken)
            => await Application.Current.Dispatcher.InvokeAsync(() 
                => Context.MainView?.Modifications?.Status?.Play?.ViewModel?.Status ?? default(ClientPlayStatus));

        public async Task<bool> WaitForStatusAsync<TState>(
            Func<Task<TState>> getStateFunc,
            TState targetState,
            CancellationToken cancellationToken,
            int timeoutMs = 3000,
            int checkIntervalMs = 250)
        {
            // Elapsed wall-clock UTC time is compared with the timeout. With the defaults 3000 and
            // 250, each iteration waits at least 250 ms, so the loop makes at most 12 checks
            // (starting at 0, 250, … 2750 ms). A timeoutMs of 0 or less skips the loop entirely.
            var timeout = TimeSpan.FromMilliseconds(timeoutMs);
            var startTime = DateTime.UtcNow;

            while (DateTime.UtcNow - startTime < timeout)
            {
                // Cancellation surfaces as an OperationCanceledException here or from Task.Delay
                // below, not as a false result.
                cancellationToken.ThrowIfCancellationRequested();

                var current = await getStateFunc();
                // The default comparer gives value equality for enum states and Equals-based
                // comparison for other types.
                if (EqualityComparer<TState>.Default.Equals(current, targetState))
                {
                    this._logger.Log($"Ожидаемый статус достигнут: {targetState}");
                    return true;
                }

                this._logger.Log($"Текущий статус: {current}, ожидаем: {targetState}. Ожидание...");
                await Task.Delay(checkIntervalMs, cancellationToken);
            }

            // This extra read is used only for the log message; the method returns false whatever
            // it reads.
            var finalState = await getStateFunc();
            this._logger.Log($"Таймаут ожидания статуса {targetState} ({timeoutMs}мс). Текущий статус: {finalState}");

            return false;
        }
    }
}
