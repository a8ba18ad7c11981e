/*
 * Contract for the data side of mod auto-updates: checking remote updates, loading local
 * Configurations, downloading and installing updates, checking whether the client is running,
 * post-install processing and user notifications. Updates and remote transactions are passed as
 * untyped object lists, so callers and implementations must agree on the element types.
 */
using Most.Configuration.Model;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Most.Common.Services.AutoupdateServise
{
	public interface IModUpdateDataProvider
	{
		Task<List<object>> CheckForAllUpdatesAsync(CancellationToken cancellationToken = default(CancellationToken));

		Task ShowNotificationAsync(string title, string message);

		Task<Configurations> LoadLocalConfigurationsAsync(CancellationToken cancellationToken = default(CancellationToken));

		Task<bool> DownloadAndInstallUpdatesAsync(object localConfigurations, List<object> remoteTransactions, CancellationToken cancellationToken = default(CancellationToken), bool isIntra = false);

		Task<bool> IsClientRunningAsync(CancellationToken cancellationToken = default(CancellationToken));

		Task ProcessPostUpdateInstallationAsync(CancellationToken cancellationToken = default(CancellationToken));

		Task CheckAndSetClientStatusAsync(CancellationToken cancellationToken);
	}
}
