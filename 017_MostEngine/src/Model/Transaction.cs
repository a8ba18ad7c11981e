/*
 * Base for asynchronous work on a modification file. Derived types implement Execute and report
 * progress through ProgressChanged with processed, downloaded and total byte counts.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Most.Engine.Model
{
	public abstract class Transaction
	{
		public delegate void ProgressChangedEventHandler(long bytesProcessed, long bytesDownloaded, long totalBytes);

		public abstract Task Execute();

		public event ProgressChangedEventHandler ProgressChanged;

		public string ModificationName { get; set; }
		public int Id { get; set; }

		public string Path { get; set; }

		public long DownloadSize { get; set; }

		public long Size { get; set; }

		public CancellationToken CancellationToken { get; set; }

		protected string IdMessage
		{
			get
			{
				// Ids of zero or below give no prefix; Id 7 gives "(7) ".
				if (Id <= 0) return string.Empty;

				return $"({Id}) ";
			}
		}

		protected void OnProgressChanged(long bytesProcessed, long bytesDownloaded, long totalBytes)
		{
			// With no subscribers, raising progress does nothing.
			ProgressChanged?.Invoke(bytesProcessed, bytesDownloaded, totalBytes);
		}
	}
}
