/*
 * Requests each URL only to collect its response headers, keyed by URL in a Files map. With no
 * arguments it checks the configurations and upgrade URLs from Factory.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using Talritra;
using Most.Web.Model;

namespace Most.Web
{
    public static class WGET
    {
        public static Files Load() { return Load(Factory.WGET.Default.Generate()); }

        public static Files Load(string[] urls)
        {
            var files = new Files();
            try
            {
                // A failing URL is logged and skipped, so the result keeps the headers of the
                // URLs that responded.
                foreach (var url in urls)
                {
                    try
                    {
                        using (var webClient = new WebClient())
                        {
                            // The body stream is opened and disposed at once, because only the
                            // response headers are kept.
                            using (var stream = webClient.OpenRead(url))
                            {
                            }

                            var headers = new NameValueCollection(webClient.ResponseHeaders);
                            // A URL listed twice makes Add throw; the inner catch logs it and
                            // keeps the first entry.
                            files.Add(url, headers);
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Log(exception);
                    }
                }
            }
            catch (Exception exception)
            {
                // Covers failures outside the per-URL handling, such as a null urls array, and
                // still returns the map built so far.
                Logger.Log(exception);
            }

            return files;
        }
    }
}
