/*
 * Contract supplying report data: the installed-mods log text, the client path, and a reset for
 * cached values.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Most.Common.Services.ReportServices
{
	public interface IModificationsDataProvider
	{
		Task<string> GenerateInstalledModsLogAsync(CancellationToken cancellationToken = default);
		Task<string> GetPathToClientAsync(CancellationToken cancellationToken = default);
		void ResetCache();
	}
}
