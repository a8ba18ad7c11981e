// Stand-in for the report server (register + artifact upload) on 127.0.0.1, started and stopped by
// the tests; 010's Talritra.CAT.Web.Host.Url is pointed at it. Register answers {"session_id": ...}, a new id for each
// registration; upload stores the multipart fields and the file, and is refused (403) when its session_id was not registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Stubs
{
	public sealed class ReportServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();

		public string Url { get; }
		public int UploadStatus = 200;
		public readonly List<string> Registrations = new List<string>();
		public readonly List<string> Sessions = new List<string>();
		public readonly Dictionary<string, byte[]> Upload = new Dictionary<string, byte[]>();

		public ReportServer()
		{
			var socket = new TcpListener(IPAddress.Loopback, 0);
			socket.Start();
			var port = ((IPEndPoint)socket.LocalEndpoint).Port;
			socket.Stop();

			Url = $"http://127.0.0.1:{port}/api/2";
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();
			Task.Run(Serve);
		}

		private async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch { return; }

				var body = new MemoryStream();
				context.Request.InputStream.CopyTo(body);
				var path = context.Request.Url.AbsolutePath;
				var answer = "";

				if (path == "/api/2/event/register/")
				{
					lock (this)
					{
						Registrations.Add(Encoding.UTF8.GetString(body.ToArray()));
						Sessions.Add("session-" + (Sessions.Count + 1));
						answer = $"{{\"session_id\":\"{Sessions[Sessions.Count - 1]}\"}}";
					}
				}
				else if (path == "/api/2/artifact/upload/")
				{
					lock (this)
					{
						Parse(context.Request.ContentType, body.ToArray());
						var registered = Upload.TryGetValue("session_id", out var session) && Sessions.Contains(Encoding.UTF8.GetString(session));
						context.Response.StatusCode = registered ? UploadStatus : 403;
					}
				}
				else context.Response.StatusCode = 404;

				var bytes = Encoding.UTF8.GetBytes(answer);
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		/// <summary>
		/// multipart/form-data: each part's name (from Content-Disposition) maps to its raw bytes.
		/// </summary>
		private void Parse(string contentType, byte[] body)
		{
			var boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"');
			var text = Encoding.Latin1.GetString(body);

			foreach (var part in text.Split(boundary))
			{
				var split = part.IndexOf("\r\n\r\n");
				if (split < 0) continue;

				var headers = part.Substring(0, split);
				var start = headers.IndexOf("name=") + 5;
				var name = headers.Substring(start).Split(';', '\r')[0].Trim('"');
				var content = part.Substring(split + 4, part.Length - split - 4 - 2);

				Upload[name] = Encoding.Latin1.GetBytes(content);
			}
		}

		public void Dispose()
		{
			listener.Stop();
			listener.Close();
		}
	}
}
