using System.Threading;
using System.Threading.Tasks;

namespace Most.Common.Services.Initialization
{
    /// <summary>
    /// Lets services wait until the saved sign-in session has been restored.
    /// </summary>
    public interface IInitializationCoordinator
    {
        bool IsSessionRestoreCompleted { get; }

        /// <summary>
        /// Completes when restore has finished; cancelling the token ends only this wait.
        /// </summary>
        Task WaitForSessionRestoreAsync(CancellationToken cancellationToken = default);

        void NotifySessionRestoreCompleted();
    }
}
