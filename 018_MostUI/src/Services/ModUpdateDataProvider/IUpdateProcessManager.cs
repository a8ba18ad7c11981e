using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Most.UI.Services.ModUpdateDataProvider
{
    /// <summary>
    /// Carries out the update kinds: to a new mod-pack version, within the version, and the wait
    /// after installation.
    /// </summary>
    public interface IUpdateProcessManager
    {
        Task<bool> PerformInterVersionUpdateAsync(CancellationToken cancellationToken);

        Task<bool> PerformIntraVersionUpdateAsync(
            Most.Configuration.Model.Configurations localConfig,
            List<Most.Configuration.Model.Raw.Transactions> intraVersionUpdates,
            CancellationToken cancellationToken);

        Task PerformPostUpdateInstallationAsync(CancellationToken cancellationToken);
    }
}
