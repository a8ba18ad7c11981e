/*
 * Declares asynchronous reads and writes for four separate states (application, configurations,
 * modifications and client play) and a generic wait on any state getter. Three of these are
 * different types that are all named States. The alias above fixes the bare name to the
 * application's type, and the other two are written with their namespaces.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Most.Common.Enums.States;
using States = Most.Background.Application.Model.States;

namespace Most.UI.Services.ModUpdateDataProvider
{
    /// <summary>
    /// Reads and sets the states of the application, configurations, modifications and play
    /// panels, and waits for one of them to reach a value.
    /// </summary>
    public interface IStatusManager
    {
        Task SetApplicationStatusAsync(States state, CancellationToken cancellationToken);
        Task SetConfigurationStatusAsync(Background.Configurations.Model.States state, CancellationToken cancellationToken);
        Task SetModificationStatusAsync(Background.Modifications.States state, CancellationToken cancellationToken);
        Task SetPlayStatusAsync(ClientPlayStatus status, CancellationToken cancellationToken);

        Task<States> GetApplicationStatusAsync(CancellationToken cancellationToken);
        Task<Background.Configurations.Model.States> GetConfigurationStatusAsync(CancellationToken cancellationToken);
        Task<Background.Modifications.States> GetModificationStatusAsync(CancellationToken cancellationToken);
        Task<ClientPlayStatus> GetPlayStatusAsync(CancellationToken cancellationToken);

        /// <summary>
        /// The getters take a token, so passing one as getStateFunc needs a lambda such as () =&gt;
        /// GetPlayStatusAsync(token). The timeoutMs and checkIntervalMs parameters default to 3000
        /// and 250.
        /// </summary>
        Task<bool> WaitForStatusAsync<TState>(
            Func<Task<TState>> getStateFunc,
            TState targetState,
            CancellationToken cancellationToken,
            int timeoutMs = 3000,
            int checkIntervalMs = 250);
    }
}
