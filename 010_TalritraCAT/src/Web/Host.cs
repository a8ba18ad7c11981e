/*
 * Holds the report service's base address, endpoints, form field names and header values.
 */
namespace Talritra.CAT.Web
{
	public static class Host
	{
		/// <summary>
		/// Base address, a setting; the registration and upload endpoints below derive from it.
		/// </summary>
		public static string Url = "https://reports.example/api/2";

		/// <summary>
		/// Request and Response are the tag suffixes in log lines.
		/// </summary>
		public const string Request = "Request";
		public const string Response = "Response";

		public const string SessionId = "session_id";
		public const string HardwareId = "hw_id";
		public const string FileHash = "file_hash";
		public const string ArtifactsFile = "artifacts_file";

		public static class Registration
		{
			/// <summary>
			/// Computed from Host.Url on each read, so changing Url affects the next registration
			/// and upload; each endpoint appends its own path.
			/// </summary>
			public static string Url => $"{Host.Url}/event/register/";
			public const string Name = "Registration";

			public struct Response
			{
				/// <summary>
				/// The only value read from the registration reply; it is passed on to the upload.
				/// </summary>
				public string SessionId;
			}
		}

		public static class Upload
		{
			public static string Url => $"{Host.Url}/artifact/upload/";
			public const string Name = "Upload";
		}

		public static class CacheControl
		{
			public const string Key = "cache-control";
			public const string NoCache = "no-cache";
		}

		public static class ContentType
		{
			public const string Json = "application/json";
		}
	}
}
