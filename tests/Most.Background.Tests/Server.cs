using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Talritra;
using Talritra.Application;
using Xunit;

// The parts under test keep static state (data folder, hosts, locator).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Most.Background.Tests
{
    /// <summary>
    /// The configuration server stand-in: a hand-made server folder (root document, cache index,
    /// one version with a mod package, a patch and a setup file) served on 127.0.0.1, a data folder
    /// set as Storage.Path and the CurrentApplication the parts read from the service locator.
    /// The 008 workers (013 Worker, ValueQueue, Background.Model) touch WPF types and do not run
    /// here; the tests call the steps they run, in their order.
    /// </summary>
    public sealed class Server : IDisposable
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
        public CurrentApplication Application { get; } = new CurrentApplication { Upgrade = new Talritra.Application.Model.Upgrade() };

        public Server()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();

            WriteServer();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);

            Configuration.Storage.Raw.Storage.Path = Data;
            Web.Host.Cache.Url = string.Empty;
            Web.Host.Initialize(null, Url + "root.xml", null);
            ServiceLocator.ConfigureServices(services => services.AddSingleton(Application));
        }

        public string Write(string relativePath, string text)
        {
            var path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Version entries: the three meta files, ModX's package and patch, and whatever a test adds.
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
            };
            loads.AddRange(extraLoads);
            Write("server/cache/.Configurations",
                $"<Configurations><Configuration Version=\"{Version}\" Transactions=\"{loads.Count}\"><Releases><Release Realm=\"RU\">2020-01-01T00:00:00Z</Release></Releases></Configuration></Configurations>");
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
                "<Item Name=\"ModX\"><Paths><Path>mods/x.zip</Path></Paths><Patches><Patch>patches/x.xml</Patch></Patches></Item>" +
                "</Items></Item></Items></Configuration>");
            Write($"server/cache/{Version}/.Localizations",
                $"<Configuration Version=\"{Version}\"><Items><Item Name=\"ModX\"><Localizations><Localization Language=\"ru-RU\" Name=\"Мод Икс\"/></Localizations></Item></Items></Configuration>");
            Write($"server/cache/{Version}/.Additions", $"<Configuration Version=\"{Version}\"><Additions/></Configuration>");
            Write($"server/cache/{Version}/patches/x.xml",
                "<XDocuments><XDocument Source=\"Client\" From=\"res/engine_config.xml\" To=\"engine_config.xml\" Encoding=\"utf-8\">" +
                "<XElement XPath=\"engine_config.xml/customization\"><Add><mod>x</mod></Add></XElement></XDocument></XDocuments>");
            Directory.CreateDirectory(Path.Combine(Root, "server/cache", Version, "mods"));
            using (var zip = ZipFile.Open(Path.Combine(Root, "server/cache", Version, "mods/x.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("gui/x.txt").Open()))
            {
                writer.Write("x");
            }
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

        /// <summary>
        /// What Background.Downloader.Execute does without its progress model: under the cache lock,
        /// every Load at once, then the other transactions one at a time, in order.
        /// </summary>
        public static void Execute(Engine.Model.Transactions transactions, bool lockStorageRequired = true)
        {
            Assert.True(!lockStorageRequired || Configuration.Storage.Raw.Storage.Cache.Locker.Lock());
            try
            {
                var loads = transactions.Where(transaction => transaction is Engine.Model.Load).ToList();
                Task.WhenAll(loads.Select(transaction => transaction.Execute())).Wait();
                foreach (var transaction in transactions.Except(loads))
                {
                    transaction.Execute().Wait();
                }
            }
            finally
            {
                if (lockStorageRequired) Configuration.Storage.Raw.Storage.Cache.Locker.Unlock();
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
