/*
 * Logs upload requests and responses, tagged [Upload.Request] and [Upload.Response]. The request
 * line gives the URL, the session and hardware ids, the file hash as lower-case text, the
 * artifacts file in quotes, and the form content as rendered by the String factory.
 */
using Talritra.CAT.Web;

namespace Talritra.CAT.Logging
{
	public static class Upload
	{
		public static class Request
		{
			public static void Log(string url, string sessionId, string hardwareId, byte[] hashCode, string artifactsFile,
				System.Net.Http.MultipartFormDataContent request)
			{
				Logger.Log(
					$"[{Host.Upload.Name}.{Host.Request}] Url: {url}, {Host.SessionId}: {sessionId}, {Host.HardwareId}: {hardwareId}, {Host.FileHash}: {Talritra.Factory.HashCode.Generate(hashCode).ToLower()}, {Host.ArtifactsFile}: '{artifactsFile}', Headers: {Talritra.Factory.String.Generate(request)}");
			}
		}

		public static class Response
		{
			public static void Log(System.Net.Http.HttpResponseMessage response)
			{
				Logger.Log($"[{Host.Upload.Name}.{Host.Response}] {Talritra.Factory.String.Generate(response)}");
			}
		}
	}
}
