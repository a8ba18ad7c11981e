/*
 * Contract for gathering report files into a string-to-string dictionary with optional progress
 * and cancellation, building installed-mods text and removing temporary files.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Most.Common.Services.ReportServices
{
	public interface ILogCollectorService
	{
		Task<Dictionary<string, string>> CollectLogFilesAsync(IProgress<ReportProgressInfo> progress = null, CancellationToken cancellationToken = default);
		Task<string> GenerateInstalledModsContentAsync();
		void CleanupTempFiles();
	}
}
