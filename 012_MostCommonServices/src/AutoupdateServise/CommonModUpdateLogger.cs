/*
 * Sends mod auto-update messages to Logger with a tag prefix; errors also get a Russian "ERROR"
 * marker.
 */
using Talritra;

namespace Most.Common.Services.AutoupdateServise
{
	public class CommonModUpdateLogger : IModUpdateLogger
	{
		public void Log(string message)
		{
			Logger.Log($"[ModAutoUpdate] {message}");
		}

		public void LogError(string message)
		{
			Logger.Log($"[ModAutoUpdate] ОШИБКА: {message}");
		}
	}
}
