using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

// The parts under test keep static state (log file, detected clients, settings).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talritra.Tests
{
    /// <summary>
    /// A folder relative to the working directory (Factory.Path.Normalize trims a leading '/'),
    /// removed afterwards.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; } = "t_" + Guid.NewGuid().ToString("N");

        public TempFolder() => Directory.CreateDirectory(Path);

        public string Write(string relativePath, string text)
        {
            string path = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A game folder: the executable at the root and in bin/7666 (this test assembly carries
        /// the version attributes the detection reads).
        /// </summary>
        public string WriteClient(string relativePath)
        {
            string root = System.IO.Path.Combine(Path, relativePath);
            string build = System.IO.Path.Combine(root, "bin", "7666");
            Directory.CreateDirectory(build);
            File.Copy(typeof(TempFolder).Assembly.Location, System.IO.Path.Combine(root, "Korabli.exe"));
            File.Copy(typeof(TempFolder).Assembly.Location, System.IO.Path.Combine(build, "Korabli.exe"));
            return root;
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch { }
        }
    }

    /// <summary>
    /// A one-handler HTTP server on 127.0.0.1.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Url { get; }

        public LocalServer(Action<HttpListenerContext> handler)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); } catch { return; }
                    try { handler(context); } finally { context.Response.Close(); }
                }
            });
        }

        public static void Write(HttpListenerContext context, int status, string text)
        {
            byte[] body = System.Text.Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose() => listener.Close();
    }
}
