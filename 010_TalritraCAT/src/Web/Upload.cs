/*
 * Uploads one file as a multipart form under the session and hardware ids, hashing the file before
 * it is opened for the request. The file stream and its content are disposed when the method
 * returns, after the response has arrived.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Talritra.CAT.Logging;

namespace Talritra.CAT.Web
{
	public class Upload
	{
		public string SessionId;
		public string HardwareId;

		public async Task<System.Net.Http.HttpResponseMessage> PostAsync(string path, CancellationToken token)
		{
			var hashCode = Talritra.Factory.HashCode.File.Generate(path);

			using (var fileStream = new FileStream(path, FileMode.Open))
			using (var streamContent = new System.Net.Http.StreamContent(fileStream))
			{
				var artifactsFile = System.IO.Path.GetFileName(path);
				var request = Factory.Upload.Generate(SessionId, HardwareId, streamContent, hashCode, artifactsFile);

				// The log receives the full path, while the form carries only the file name.
				Logging.Upload.Request.Log(Host.Upload.Url, SessionId, HardwareId, hashCode, path, request);
				var response = await Talritra.Factory.Http.Client.PostAsync(Host.Upload.Url, request, token);
				Logging.Upload.Response.Log(response);
				// A refused upload (non-2xx) fails the send like any other error.
				response.EnsureSuccessStatusCode();

				return response;
			}
		}
	}
}
