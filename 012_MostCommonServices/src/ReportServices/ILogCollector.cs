/*
 * Contract for one report log source: output file name, description and cancellable async
 * collection.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Most.Common.Services.ReportServices
{
	public interface ILogCollector
	{
		string FileName { get; }
		string Description { get; }
		Task<LogCollectionResult> CollectAsync(CancellationToken cancellationToken);
	}
}
