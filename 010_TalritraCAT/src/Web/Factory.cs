/*
 * Builds the web objects: a WebClient for registration with JSON content type and caching off, a
 * parser for the registration reply, and upload objects with their multipart form. The reply is
 * read as JSON into an XML document, and the Xml value factory takes session_id from it.
 */
using System.Net;
using System.Net.Http;
using System.Xml.Linq;

namespace Talritra.CAT.Web
{
	public static class Factory
	{
		public static class Response
		{
			public static XDocument Generate(string response)
			{
				return CAT.Factory.XDocument.Generate(response, null);
			}
		}

		public static class Registration
		{
			public static Web.Registration Generate()
			{
				var host = new WebClient();
				host.Headers[HttpRequestHeader.ContentType] = Host.ContentType.Json;
				host.Headers[HttpRequestHeader.CacheControl] = Host.CacheControl.NoCache;

				return new Web.Registration {Host = host};
			}

			public static class Response
			{
				public static Host.Registration.Response Generate(string response)
				{
					var document = Factory.Response.Generate(response);

					return new Host.Registration.Response
					{
						SessionId = Talritra.Factory.Xml.Value.Generate(document, Host.SessionId)
					};
				}
			}
		}

		public static class Upload
		{
			public static Web.Upload Generate(string sessionId, string hardwareId)
			{
				return new Web.Upload {SessionId = sessionId, HardwareId = hardwareId};
			}

			public static MultipartFormDataContent Generate(string sessionId, string hardwareId, StreamContent stream,
				byte[] hashCode, string artifactsFile)
			{
				// The form holds session_id, hw_id (empty when null), file_hash as lower-case
				// text, and the file stream under artifacts_file with its file name.
				return new MultipartFormDataContent
				{
					{new StringContent(sessionId), Host.SessionId},
					{new StringContent(hardwareId ?? string.Empty), Host.HardwareId},
					{new StringContent(Talritra.Factory.HashCode.Generate(hashCode).ToLower()), Host.FileHash},
					{stream, Host.ArtifactsFile, artifactsFile}
				};
			}
		}
	}
}
