using System;
using System.Text;

namespace Talritra.Interfaces
{
	/// <summary>
	/// Writes messages, exceptions and raw data to a log.
	/// </summary>
	public interface ILogger
	{
		void Log(string message);
		void DebugLog(string message);
		void Log(string[] messages);
		void Log(System.Exception exception);
		void Log(string message, System.Exception exception);
		void Log(byte[] data, Encoding encoding);
	}
}
