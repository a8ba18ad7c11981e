/*
 * Builds a curl command line from an HttpClient and a request, putting the client's default
 * headers, the request headers and the content headers each as a -H option.
 */
using System.Linq;
using System.Net.Http;
using System.Text;

namespace Most.Common.Utilities.Authorization
{
	/// <summary>
	/// Debug helper: writes a request out as the curl command that repeats it.
	/// </summary>
	public static class HttpClientExtensions
	{
		public static string GenerateCurlInString(this HttpClient client, HttpRequestMessage request)
		{
			// A relative request URI is combined with BaseAddress when there is one; with no
			// request URI the base address itself is used.
			var uri = request.RequestUri == null
				? client.BaseAddress
				: request.RequestUri.IsAbsoluteUri || client.BaseAddress == null ? request.RequestUri : new System.Uri(client.BaseAddress, request.RequestUri);

			var sb = new StringBuilder();
			sb.Append($"curl -X {request.Method.Method} '{uri}'");
			foreach (var header in client.DefaultRequestHeaders.Concat(request.Headers))
			{
				sb.Append($" -H '{header.Key}: {string.Join(", ", header.Value)}'");
			}
			if (request.Content != null)
			{
				foreach (var header in request.Content.Headers)
				{
					sb.Append($" -H '{header.Key}: {string.Join(", ", header.Value)}'");
				}
				// The body is read synchronously as text and written after --data.
				sb.Append($" --data '{request.Content.ReadAsStringAsync().GetAwaiter().GetResult()}'");
			}
			return sb.ToString();
		}
	}
}
