/*
 * Downloads a plain-text list from a settable address and splits it into non-empty lines. A failed
 * download is logged instead of thrown, so callers get null rather than an exception.
 */
using System;
using System.Net;
using Talritra;

namespace Most.Web
{
    public static class CDN
    {
        public static class Information
        {
            /// <summary>
            /// Set from outside to point the request elsewhere (tests use 127.0.0.1).
            /// </summary>
            public static string Url { get; set; } = "http://iam.gcdn.co/info";

            public static string[] Load()
            {
                string[] lines = default;
                try
                {
                    using (var webClient = new WebClient())
                    {
                        var content = webClient.DownloadString(Url);
                        if (!string.IsNullOrEmpty(content))
                        {
                            // Splitting on Resources.BreakLines with RemoveEmptyEntries drops
                            // blank lines. Text made only of separators yields an empty array, not
                            // null.
                            lines = content.Split(Resources.BreakLines, StringSplitOptions.RemoveEmptyEntries);
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logger.Log(exception);
                }

                return lines;
            }
        }
    }
}
