using System;
using System.Text;

using Talritra.Helpers;

namespace Talritra
{
	/// <summary>
	/// Static entry to the shared log file (Logging.Stream). Each call takes its own handle, so the
	/// file is opened and closed per call unless an AppLogger.Buffered handle is alive.
	/// </summary>
	public static class Logger
	{
		#region Log

		public static void Log(String message)
		{
			Log(message, null);
		}

		public static void Log(System.Exception exception)
		{
			Log(String.Empty, exception);
		}

		public static void Log(String message, System.Exception exception)
		{
			using (Logging.Stream stream = Logging.Stream.Create())
			{
				stream.Log(message, exception);
			}
		}

		public static void Log(String[] messages)
		{
			if (messages != null)
			{
				using (Logging.Stream.Create())
				{
					foreach (String message in messages)
						Log(message);
				}
			}
		}

		public static void Log(Byte[] data, Encoding encoding)
		{
			using (Logging.Stream stream = Logging.Stream.Create())
			{
				stream.Log(data, encoding);
			}
		}

		/// <summary>
		/// Written only when tracing is switched on from the command line.
		/// </summary>
		public static void DebugLog(String message)
		{
			if (CommandLineHelper.IsTraceEnabled)
				Log("[Debug]" + message);
		}

		#endregion

		#region Trace

		/// <summary>
		/// Console output without a line break, for console tools.
		/// </summary>
		public static void Trace(String message)
		{
			Console.Write(message);
		}

		public static void Trace(System.Exception exception)
		{
			Log(exception);
		}

		public static void TraceLine(String message)
		{
			Log(message);
		}

		#endregion

		#region Flush

		public static void Flush()
		{
			Logging.Stream.Flush();
		}

		#endregion

		#region Pack

		/// <summary>
		/// Zips the log file beside it (same name, .zip) and returns the exception metrics of the
		/// packed log.
		/// </summary>
		public static Logging.Metrics Pack(out String path)
		{
			path = String.IsNullOrEmpty(Logging.Stream.Path) ? null : System.IO.Path.ChangeExtension(Logging.Stream.Path, ".zip");
			return Logging.Stream.Pack(path);
		}

		#endregion

		/// <summary>
		/// Count and combined hash of the exceptions logged since the last trim.
		/// </summary>
		public static Logging.Metrics Exceptions => Logging.Exception.Metrics;
	}
}
