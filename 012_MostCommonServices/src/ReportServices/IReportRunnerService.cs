/*
 * Contract to start report generation with optional progress, cancel it, and release resources.
 */
using System;
using System.Threading.Tasks;

namespace Most.Common.Services.ReportServices
{
	public interface IReportRunnerService : IDisposable
	{
		Task<bool> RunReportGenerationAsync(IProgress<ReportProgressInfo> progress = null);

		void CancelReportGeneration();
	}
}
