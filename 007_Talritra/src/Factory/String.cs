using System.Net.Http;

namespace Talritra.Factory
{
    /// <summary>
    /// One-line text of HTTP messages for the log.
    /// </summary>
    public static class String
    {
        public static string Generate(HttpContent content) => content?.Headers.ToString().Replace(System.Environment.NewLine, "; ").Trim(' ', ';');

        public static string Generate(HttpResponseMessage response)
            => response == null ? null : $"{(int)response.StatusCode} {response.ReasonPhrase}; {Generate(response.Content)}";
    }
}
