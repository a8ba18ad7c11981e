// Stand-in for the configuration server: a hand-made server folder served on 127.0.0.1 — the root
// document, a setup file and the cache: its index (.Configurations) lists Shared and one version.
// Shared holds the opener video Video/MK.mp4 and the meta files every listed version needs to load
// (.Configuration, .Localizations, .Additions), all in its .Transactions. The version holds the meta
// files, two modifications (ModX: mods/x.zip and patches/x.xml; ModY: mods/y.zip) and .Transactions.
// The tests start and stop it; run as a program it prints the cache URL to give 015 as its argument
// and serves until stopped.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs
{
    /// <summary>
    /// The server folder and the data and client folders a test adds sit under one temp Root.
    /// </summary>
    public sealed class ConfigurationServer : IDisposable
    {
        public const string Version = "0.13.0.0";
        public const string SetupVersion = "9.0.0.0";

        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// A temp folder, given relative to the working directory, as Talritra.Factory.Path.Normalize
        /// trims the leading '/' of an absolute path.
        /// </summary>
        public string Root { get; } = Path.GetRelativePath(Environment.CurrentDirectory, Path.Combine(Path.GetTempPath(), "background-tests-" + Guid.NewGuid().ToString("N")));
        public string Url { get; }
        public string Data => Path.Combine(Root, "data");
        public string Cache => Path.Combine(Data, ".Cache");
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public ConfigurationServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();

            WriteServer();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        public static void Main()
        {
            using (var server = new ConfigurationServer())
            using (var stop = new ManualResetEventSlim())
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); }))
            {
                Console.WriteLine($"Configuration server stand-in on {server.Url} (root document {server.Url}root.xml)");
                Console.WriteLine($"Cache URL: {server.Url}cache");
                Console.WriteLine("Ctrl+C (or SIGTERM) stops it and deletes its folder.");
                stop.Wait();
            }
        }

        public string Write(string relativePath, string text)
        {
            var path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Version entries: the three meta files, ModX's package and patch, ModY's package, and
        /// whatever a test adds. The index lists Shared first, without releases.
        /// </summary>
        public void WriteVersion(params string[] extraLoads)
        {
            var loads = new List<string>
            {
                "<Load Timestamp=\"2024-01-01T00:00:00Z\" Id=\"1\" IsRequired=\"true\">.Configuration</Load>",
                "<Load Timestamp=\"2024-01-01T00:00:00Z\" Id=\"2\" IsRequired=\"true\">.Localizations</Load>",
                "<Load Timestamp=\"2024-01-01T00:00:00Z\" Id=\"3\" IsRequired=\"true\">.Additions</Load>",
                "<Load Timestamp=\"2024-01-01T00:00:01Z\" Id=\"4\" Size=\"200\" Destination=\"RES_MODS\\VERSION\">mods/x.zip</Load>",
                "<Load Timestamp=\"2024-01-01T00:00:01Z\" Id=\"5\" Size=\"10\">patches/x.xml</Load>",
                "<Load Timestamp=\"2024-01-01T00:00:01Z\" Id=\"6\" Size=\"200\" Destination=\"RES_MODS\\VERSION\">mods/y.zip</Load>",
            };
            loads.AddRange(extraLoads);
            Write("server/cache/.Configurations",
                "<Configurations><Configuration Version=\"Shared\" Transactions=\"4\"><Releases/></Configuration>" +
                $"<Configuration Version=\"{Version}\" Transactions=\"{loads.Count}\"><Releases><Release Realm=\"RU\">2020-01-01T00:00:00Z</Release></Releases></Configuration></Configurations>");
            Write($"server/cache/{Version}/.Transactions",
                $"<Configuration Version=\"{Version}\"><Transactions>{string.Concat(loads)}</Transactions></Configuration>");
        }

        private void WriteServer()
        {
            Write("server/root.xml",
                $"<Most><Configurations><Configuration Available=\"true\" Version=\"1.0\"><Setup Version=\"{SetupVersion}\" Url=\"{Url}setup/Most.Setup.exe\" Size=\"5\"/>" +
                $"<Cache Url=\"{Url}cache\"/></Configuration></Configurations></Most>");
            Write("server/setup/Most.Setup.exe", "setup");
            WriteVersion();
            Write($"server/cache/{Version}/.Configuration",
                $"<Configuration Version=\"{Version}\" Name=\"Root\"><Items><Item Name=\"Group\"><Items>" +
                "<Item Name=\"ModX\" Enabled=\"true\"><Paths><Path>mods/x.zip</Path></Paths><Patches><Patch>patches/x.xml</Patch></Patches></Item>" +
                "<Item Name=\"ModY\" Enabled=\"true\"><Paths><Path>mods/y.zip</Path></Paths></Item>" +
                "</Items></Item></Items></Configuration>");
            Write($"server/cache/{Version}/.Localizations",
                $"<Configuration Version=\"{Version}\"><Items><Item Name=\"ModX\"><Localizations><Localization Language=\"ru-RU\" Name=\"Мод Икс\"/></Localizations></Item>" +
                "<Item Name=\"ModY\"><Localizations><Localization Language=\"ru-RU\" Name=\"Мод Игрек\"/></Localizations></Item></Items></Configuration>");
            Write($"server/cache/{Version}/.Additions", $"<Configuration Version=\"{Version}\"><Additions/></Configuration>");
            Write($"server/cache/{Version}/patches/x.xml",
                "<XDocuments><XDocument Source=\"Client\" From=\"res/engine_config.xml\" To=\"engine_config.xml\" Encoding=\"utf-8\">" +
                "<XElement XPath=\"engine_config.xml/customization\"><Add><mod>x</mod></Add></XElement></XDocument></XDocuments>");
            Directory.CreateDirectory(Path.Combine(Root, "server/cache", Version, "mods"));
            foreach (var name in new[] { "x", "y" })
            {
                using (var zip = ZipFile.Open(Path.Combine(Root, "server/cache", Version, $"mods/{name}.zip"), ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry($"gui/{name}.txt").Open()))
                {
                    writer.Write(name);
                }
            }
            Write("server/cache/Shared/.Transactions",
                "<Configuration Version=\"Shared\"><Transactions>" +
                "<Load Timestamp=\"2024-01-01T00:00:00Z\" Id=\"1\" IsRequired=\"true\">.Configuration</Load>" +
                "<Load Timestamp=\"2024-01-01T00:00:00Z\" Id=\"2\" IsRequired=\"true\">.Localizations</Load>" +
                "<Load Timestamp=\"2024-01-01T00:00:00Z\" Id=\"3\" IsRequired=\"true\">.Additions</Load>" +
                "<Load Timestamp=\"2024-01-01T00:00:01Z\" Id=\"4\" Size=\"5\" IsRequired=\"true\">Video/MK.mp4</Load></Transactions></Configuration>");
            Write("server/cache/Shared/.Configuration", "<Configuration Version=\"Shared\" Name=\"Shared\"/>");
            Write("server/cache/Shared/.Localizations", "<Configuration Version=\"Shared\"><Items/></Configuration>");
            Write("server/cache/Shared/.Additions", "<Configuration Version=\"Shared\"><Additions/></Configuration>");
            Write("server/cache/Shared/Video/MK.mp4", "video");
        }

        /// <summary>
        /// Copies the server's cache into the data folder, as a full download leaves it.
        /// </summary>
        public void CopyCache()
        {
            foreach (var file in Directory.GetFiles(Path.Combine(Root, "server/cache"), "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(Cache, Path.GetRelativePath(Path.Combine(Root, "server/cache"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var path = Path.Combine(Root, "server", Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
                Requests.Enqueue(context.Request.Url.AbsolutePath);
                if (File.Exists(path))
                {
                    var data = File.ReadAllBytes(path);
                    context.Response.ContentLength64 = data.Length;
                    await context.Response.OutputStream.WriteAsync(data);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
