/*
 * Contract that builds a full report into an optional output directory at an Ionic.Zlib
 * compression level, with progress and cancellation, returning success.
 */
using Ionic.Zlib;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Most.Common.Services.ReportServices
{
	public interface IReportService
	{
		Task<bool> CreateFullReportAsync(string outputDirectory = null, CompressionLevel compressionLevel = CompressionLevel.BestCompression, IProgress<ReportProgressInfo> progress = null, CancellationToken cancellationToken = default);
	}
}
