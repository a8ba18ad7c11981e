using System;
using System.Threading;
using System.Threading.Tasks;
using Talritra;

namespace Most.Common.Services.ReportServices
{
	/// <summary>
	/// Base of the collectors that place their output in a folder of the report. A failure becomes
	/// a fallback text naming the error; cancellation gives null.
	/// </summary>
	public abstract class BaseLogCollector : ILogCollector
	{
		public abstract string FileName { get; }
		public abstract string Description { get; }
		public virtual string SubDirectory => string.Empty;

		public async Task<LogCollectionResult> CollectAsync(CancellationToken cancellationToken)
		{
			LogCollectionResult result;
			try
			{
				result = await OnCollectAsync(cancellationToken);
			}
			catch (OperationCanceledException)
			{
				return null;
			}
			catch (Exception ex)
			{
				Logger.Log($"Ошибка при сборе '{Description}'", ex);
				result = CreateFallback("Ошибка при сборе информации: " + ex.Message);
			}

			if (result != null)
			{
				result.SubDirectory = SubDirectory;
			}
			return result;
		}

		protected abstract Task<LogCollectionResult> OnCollectAsync(CancellationToken cancellationToken);

		protected LogCollectionResult CreateFallback(string message)
		{
			return LogCollectionResult.FromContent($"=== {Description} ===\n{message}\n", FileName);
		}

		protected LogCollectionResult FromFiles(string[] filePaths, long[] fileSizes)
		{
			return LogCollectionResult.FromFiles(FileName, filePaths, fileSizes);
		}
	}
}
