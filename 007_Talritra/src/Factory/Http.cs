/*
 * Shares one HttpClient, set up once in the static constructor, between two download routines.
 * DownloadAndSaveFileAsync resumes a partial file by requesting the bytes after its current length
 * and reports percent progress. DownloadFileTransactionAsync writes a fresh file from an http(s)
 * address, deleting the partial output if the transfer fails, or copies a local path. Both network
 * paths start reading as soon as headers arrive and stream the body through a 64 KB buffer instead
 * of buffering it in memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;

namespace Talritra.Factory
{
    public class Http
    {
        private static readonly HttpClient _client;

        static Http()
        {
            // Устанавливаем лимит одновременных соединений (оставляем запас)
            ServicePointManager.DefaultConnectionLimit = Math.Min(Math.Max(Environment.ProcessorCount, 8), 32);

            // The User-Agent is the product name with its dots removed, then a slash and the file
            // version; Most and 1.0 are used when the attributes are absent.
            var product = GetAssemblyAttribute<AssemblyProductAttribute>()?.Product.Replace(".", "") ?? "Most";
            var version = GetAssemblyAttribute<AssemblyFileVersionAttribute>()?.Version ?? "1.0";
            // Gzip and deflate bodies are decompressed by the handler before the read loops below
            // see them.
            var handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
            // A single client serves every call so that connections are reused.
            _client = new HttpClient(handler);

            _client.DefaultRequestHeaders.UserAgent.ParseAdd($"{product}/{version}");
        }
        public static HttpClient Client => _client;

        /// <summary>
        /// Returns the first attribute of type T on the executing assembly, or null if there is
        /// none.
        /// </summary>
        private static T GetAssemblyAttribute<T>() where T : System.Attribute =>
            Assembly.GetExecutingAssembly()
                    .GetCustomAttributes(typeof(T))
                    .OfType<T>()
                    .FirstOrDefault();

        public static async Task DownloadAndSaveFileAsync(Uri url,
                                                          string path,        // Путь к файлу
                                                          IProgress<double> status,  // Отслеживаемый процент (статус)
                                                          CancellationToken token)
        {
            // Starts at the existing file's length so that an unfinished download resumes. A
            // missing file throws FileNotFoundException, which leaves 0, so the whole file is
            // requested.
            long currentPosition = 0;
            try
            {
                var fileInfo = new FileInfo(path);

                currentPosition = fileInfo.Length;
            }
            catch (FileNotFoundException) { }

            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                // Open-ended range bytes=N-, e.g. a 1000-byte partial file requests bytes=1000-.
                request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(currentPosition, null);

                using (var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token)
                                                   .ConfigureAwait(false))
                {
                    // A 416 reply ends the method quietly and leaves the existing file untouched,
                    // as when the local file already covers the whole remote one.
                    if (response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                        return;

                    // Any other non-success status throws HttpRequestException before the file is
                    // opened.
                    response.EnsureSuccessStatusCode();

                    // Only a 206 continues the file; a server ignoring the range sends the whole
                    // file (200), which replaces it.
                    bool resumed = response.StatusCode == HttpStatusCode.PartialContent;
                    if (!resumed)
                        currentPosition = 0;

                    using (var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var fs = new FileStream(
                            path,
                            resumed ? FileMode.Append : FileMode.Create, // При докачке дописываем файл
                            FileAccess.Write,
                            FileShare.None))
                    {
                        // With no Content-Length, no progress is reported at all. Otherwise the
                        // total is the resumed offset plus this response's length.
                        long? contentLength = response.Content.Headers.ContentLength;
                        long length = contentLength ?? 0;
                        long totalSize = currentPosition + length;

                        byte[] buffer = new byte[65536]; // 64 KB // По умолчанию - 81920 байт (80 KB)

                        int bytesReceived;
                        while ((bytesReceived = await responseStream.ReadAsync(buffer, 0, buffer.Length, token)
                                                                    .ConfigureAwait(false)) > 0)
                        {
                            await fs.WriteAsync(buffer, 0, bytesReceived).ConfigureAwait(false);

                            if (length > 0)
                            {
                                currentPosition += bytesReceived;
                                // Percent of the whole file. E.g. 1000 bytes already present, 3000
                                // in this response and 1500 read so far give 2500 * 100 / 4000 =
                                // 62.5.
                                double progressValue = (double)(currentPosition * 100) / (double)totalSize;
                                status?.Report(progressValue);
                            }
                        }
                    }
                }
            }
        }

        public static async Task DownloadFileTransactionAsync(string url,
                                                              string path,
                                                              IProgress<int> status,  // Отслеживаемый процент (статус)
                                                              CancellationToken token)
        {
            if (url.StartsWith("http://") ||
                url.StartsWith("https://"))
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                using (var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();

                    try
                    {
                        using (var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        using (var fs = File.Create(path))
                        {
                            var buffer = new byte[65536]; // 64 KB // По умолчанию - 81920 байт (80 KB)

                            int bytesReceived;
                            while ((bytesReceived = await responseStream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                            {
                                await fs.WriteAsync(buffer, 0, bytesReceived, token).ConfigureAwait(false);

                                // Reports each chunk's size, not a running total or a percentage,
                                // so the receiver has to add them up.
                                status?.Report(bytesReceived);
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                        // Runs on any failure, cancellation included. The using blocks have
                        // already closed the file, so the partial data can be deleted before the
                        // exception is rethrown.
                        Logger.Log("Error loading file " + url + ". Deleting loaded data.");
                        try
                        {
                            File.Delete(path);
                        }
                        catch
                        {
                            // A failed delete is only logged, so the original exception still
                            // propagates.
                            Logger.Log("Error deleting file " + path);
                        }
                        throw;
                    }

                }
            }
            else
            {
                using (var fs = File.OpenRead(url))
                using (var dst = File.Create(path))
                {
                    // The local copy does not use the token and reports the source length once, at
                    // the end.
                    await fs.CopyToAsync(dst).ConfigureAwait(false);
                    status?.Report((int)fs.Length);
                }
            }
        }
    }
}
