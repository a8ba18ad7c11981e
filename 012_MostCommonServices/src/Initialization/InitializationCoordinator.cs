using System.Threading.Tasks;

namespace Most.Common.Services.Initialization
{
    /// <summary>
    /// Реализация координатора инициализации.
    /// </summary>
    public class InitializationCoordinator : IInitializationCoordinator
    {
        private readonly TaskCompletionSource<bool> _sessionRestoreTcs = new TaskCompletionSource<bool>();

        /// <inheritdoc/>
        public bool IsSessionRestoreCompleted => _sessionRestoreTcs.Task.IsCompleted;

        /// <inheritdoc/>
        public Task WaitForSessionRestoreAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // Once restore has finished, a completed task is returned and the token is never
            // registered.
            if (_sessionRestoreTcs.Task.IsCompleted)
                return Task.CompletedTask;

            // A cancelled token ends only this caller's wait; the shared task stays pending for
            // the other waiters.
            return _sessionRestoreTcs.Task.WaitAsync(cancellationToken);
        }

        /// <inheritdoc/>
        public void NotifySessionRestoreCompleted()
        {
            // TrySetResult makes repeated notifications harmless; only the first one completes the
            // task.
            _sessionRestoreTcs.TrySetResult(true);
        }
    }
}
