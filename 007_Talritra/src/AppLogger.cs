using System;
using System.Text;

using Talritra.Interfaces;

namespace Talritra
{
	/// <summary>
	/// The application's logger: points the shared log file into the data folder and writes
	/// through the static Logger.
	/// </summary>
	public class AppLogger : ILogger
	{
		#region Properties

		public const String FileName = "Most.log";

		public String Path { get; }

		#endregion

		public AppLogger(String dataPath)
		{
			Storage.Folder.Create(dataPath);
			Path = System.IO.Path.Combine(dataPath, FileName);
			Logging.Stream.Path = Path;
			// The file is kept short: one over the limit is started anew.
			Logging.Stream.Trim();
		}

		#region ILogger

		public void Log(String message) => Logger.Log(message);

		public void DebugLog(String message) => Logger.DebugLog(message);

		public void Log(String[] messages) => Logger.Log(messages);

		public void Log(System.Exception exception) => Logger.Log(exception);

		public void Log(String message, System.Exception exception) => Logger.Log(message, exception);

		public void Log(Byte[] data, Encoding encoding) => Logger.Log(data, encoding);

		#endregion

		#region Buffered

		/// <summary>
		/// Keeps the log file open until disposed, so a run of Log calls does not reopen it each
		/// time.
		/// </summary>
		public sealed class Buffered : IDisposable
		{
			private Logging.Stream stream;
			private Boolean disposed;

			public Buffered()
			{
				stream = Logging.Stream.Create();
			}

			public void Dispose()
			{
				if (!disposed)
				{
					disposed = true;
					stream.Dispose();
				}
			}
		}

		#endregion
	}
}
