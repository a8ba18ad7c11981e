/*
 * Writes the registration request's URL, method and body, and the raw reply, to the logger, tagged
 * [Registration.Request] and [Registration.Response].
 */
using Talritra.CAT.Web;

namespace Talritra.CAT.Logging
{
	public static class Registration
	{
		public static class Request
		{
			public static void Log(string url, string method, string data)
			{
				Logger.Log($"[{Host.Registration.Name}.{Host.Request}] Url: {url}, Method: {method}, Data: {data}");
			}
		}

		public static class Response
		{
			public static void Log(string response)
			{
				Logger.Log($"[{Host.Registration.Name}.{Host.Response}] {response}");
			}
		}
	}
}
