/*
 * Finds a free loopback port by binding a TcpListener to port 0, then serves that URL with an
 * HttpListener. A background loop handles the requests one at a time.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Talritra.Tests
{
    /// <summary>
    /// A one-handler HTTP server on 127.0.0.1.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Url { get; }

        public LocalServer(Action<HttpListenerContext> handler)
        {
            // Port 0 lets the system pick a free port, which is read back and then released for
            // HttpListener to use.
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
                    // When Dispose closes the listener, the pending GetContextAsync throws and the
                    // loop returns.
                    try { context = await listener.GetContextAsync(); } catch { return; }
                    // The response is closed after the handler, even when the handler throws.
                    try { handler(context); } finally { context.Response.Close(); }
                }
            });
        }

        public static void Write(HttpListenerContext context, int status, string text)
        {
            byte[] body = System.Text.Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            // Status and length are set before the body is written, because HttpListener sends
            // headers on the first write.
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose() => listener.Close();
    }
}
