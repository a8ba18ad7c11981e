using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Talritra;
using Talritra.Application;
using Xunit;

// The cycle below sets the static cache folder and hosts, which VersionCheckerTests also sets.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Most.UI.Tests
{
    /// <summary>
    /// The mod auto-update cycle from the update found to the updated mod in the client. Its
    /// steps run here as UpdateProcessManager and the modifications StateProcessor order them:
    /// neither can run on this machine (UpdateProcessManager's status manager and dispatcher,
    /// ModificationsView and the 008 workers need WPF), so each step calls what its worker runs.
    /// </summary>
    public sealed class ModUpdateInstallTests : IDisposable
    {
        private const string Version = "0.13.0.0";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root = Path.GetRelativePath(Environment.CurrentDirectory, Path.Combine(Path.GetTempPath(), "mod-update-tests-" + Guid.NewGuid().ToString("N")));
        private readonly string _url;

        public ModUpdateInstallTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(_url);
            _listener.Start();
            Task.Run(Serve);

            Write("server/root.xml", $"<Most><Configurations><Configuration Available=\"true\" Version=\"1.0\"><Setup Version=\"0.0.0.1\" Url=\"{_url}setup.exe\" Size=\"1\"/><Cache Url=\"{_url}cache\"/></Configuration></Configurations></Most>");
            Write($"server/cache/{Version}/.Configuration", $"<Configuration Version=\"{Version}\" Name=\"Root\"><Items><Item Name=\"Group\"><Items><Item Name=\"ModX\" Enabled=\"true\"><Paths><Path>mods/x.zip</Path></Paths></Item></Items></Item></Items></Configuration>");
            Write($"server/cache/{Version}/.Localizations", $"<Configuration Version=\"{Version}\"><Items><Item Name=\"ModX\"><Localizations><Localization Language=\"ru-RU\" Name=\"X\"/></Localizations></Item></Items></Configuration>");
            Write($"server/cache/{Version}/.Additions", $"<Configuration Version=\"{Version}\"><Additions/></Configuration>");
            Publish("1");

            Configuration.Storage.Raw.Storage.Path = Path.Combine(_root, "data");
            Web.Host.Cache.Url = string.Empty;
            Web.Host.Initialize(null, _url + "root.xml", null);
            ServiceLocator.ConfigureServices(services => services.AddSingleton(new CurrentApplication { Upgrade = new Talritra.Application.Model.Upgrade() }));
        }

        public void Dispose()
        {
            _listener.Close();
            try { Directory.Delete(_root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void AfterTheUpdateTheInstallStepPutsTheNewVersionIntoTheClient()
        {
            // A full download, then ModX installed in a client of that version.
            using (var host = new WebClient())
            {
                Web.Host.Load(host);
            }
            Web.Configurations.DownloadAsync(CancellationToken.None).Wait();
            var raw = Web.Transactions.DownloadAsync(Configuration.Storage.Raw.Configurations.Deserialize(), CancellationToken.None).Result;
            Execute(Engine.Factory.Model.Download.Transactions.Generate(raw, CancellationToken.None));
            var client = Client();
            Install(client);
            var file = Path.Combine(client.Extensions.PathResMods, "gui/x.txt");
            Assert.Equal("1", File.ReadAllText(file));

            // The server publishes ModX anew (a later Load of its package); the cycle finds it
            // (ModUpdateDataProvider.CheckIntraVersionUpdatesForVersionAsync) and runs the
            // configurations update (PerformIntraVersionUpdateAsync's updater).
            Publish("2", "<Load Timestamp=\"2024-02-01T00:00:00Z\" Id=\"5\" Size=\"200\" Destination=\"RES_MODS\\VERSION\">mods/x.zip</Load>");
            using (var host = new WebClient())
            {
                var updates = Web.Transactions.Load(host, Web.Configurations.Load(host));
                Execute(Engine.Factory.Model.Update.Transactions.Generate(Configuration.Storage.Configurations.Deserialize(), updates, CancellationToken.None));
            }

            // Then the modifications state the manager now sets, Install, runs the installer on
            // the current selection. (The configurations reload before it, on application Done,
            // rebuilds the selection through WPF's dispatcher; ModX's package path is unchanged.)
            Install(client);

            Assert.Equal("2", File.ReadAllText(file));
            Assert.Equal(new[] { "ModX" }, Modification.Storage.Modifications.Deserialize(client.Extensions.PathResMods, client.Extensions.PathMods).Names);
        }

        /// <summary>
        /// The client with ModX selected as the modifications page leaves it. The Selected setter
        /// raises its event through WPF's dispatcher, so the set goes into its field.
        /// </summary>
        private Engine.Model.Client Client()
        {
            var path = Path.Combine(_root, "client");
            Write("client/bin/1/res/engine_config.xml", "<engine_config.xml><customization/></engine_config.xml>");
            Directory.CreateDirectory(Path.Combine(path, "bin/1/res_mods"));
            Directory.CreateDirectory(Path.Combine(path, "bin/1/mods"));
            var client = new Engine.Model.Client(new Talritra.Model.Client
            {
                Path = path,
                Version = Version,
                Realm = "RU",
                Executables = new Talritra.Model.Executables(),
                Runner = new Talritra.Model.Executable(),
                Extensions = new Talritra.Model.Extensions { Path = Path.Combine(path, "bin/1") }
            });
            client.Configuration = Configuration.Storage.Configurations.Deserialize().Actual("RU");
            var selected = Modification.Factory.Model.Modifications.Generate();
            selected.Add(Factories.ModificationsItemFactory.Generate(client.Realm, client.Transactions, client.Configuration.Find("ModX")));
            client.Modifications = new Engine.Model.Modifications { Client = client };
            typeof(Engine.Model.Modifications).GetField("selected", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(client.Modifications, selected);
            return client;
        }

        /// <summary>
        /// What StateProcessor starts on Install (Background.Modifications.Storage.Install): the
        /// installer's clean-up, plan, run under the cache lock and record of the installed set.
        /// </summary>
        private static void Install(Engine.Model.Client client)
        {
            Assert.Empty(Engine.Storage.Modifications.CleanUpFolder(client, CancellationToken.None));
            Execute(Engine.Factory.Model.Install.Transactions.Generate(client, CancellationToken.None));
            Engine.Factory.Model.Modifications.Actual.Generate(client.Modifications.Selected, client.Extensions.PathResMods, client.Extensions.PathMods);
        }

        /// <summary>
        /// Background.Downloader.Execute without its progress model: under the cache lock, the
        /// loads, then the other transactions in order.
        /// </summary>
        private static void Execute(Engine.Model.Transactions transactions)
        {
            Assert.True(Configuration.Storage.Raw.Storage.Cache.Locker.Lock());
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
                Configuration.Storage.Raw.Storage.Cache.Locker.Unlock();
            }
        }

        /// <summary>
        /// The version's entries (three meta files, ModX's package and any later ones) and a
        /// package whose gui/x.txt holds the given text.
        /// </summary>
        private void Publish(string content, params string[] laterLoads)
        {
            var loads = new[]
            {
                "<Load Timestamp=\"2024-01-01T00:00:00Z\" Id=\"1\" IsRequired=\"true\">.Configuration</Load>",
                "<Load Timestamp=\"2024-01-01T00:00:00Z\" Id=\"2\" IsRequired=\"true\">.Localizations</Load>",
                "<Load Timestamp=\"2024-01-01T00:00:00Z\" Id=\"3\" IsRequired=\"true\">.Additions</Load>",
                "<Load Timestamp=\"2024-01-01T00:00:01Z\" Id=\"4\" Size=\"200\" Destination=\"RES_MODS\\VERSION\">mods/x.zip</Load>"
            }.Concat(laterLoads).ToList();
            Write("server/cache/.Configurations", $"<Configurations><Configuration Version=\"{Version}\" Transactions=\"{loads.Count}\"><Releases><Release Realm=\"RU\">2020-01-01T00:00:00Z</Release></Releases></Configuration></Configurations>");
            Write($"server/cache/{Version}/.Transactions", $"<Configuration Version=\"{Version}\"><Transactions>{string.Concat(loads)}</Transactions></Configuration>");
            var package = Path.Combine(_root, "server/cache", Version, "mods/x.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(package));
            File.Delete(package);
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("gui/x.txt").Open()))
            {
                writer.Write(content);
            }
        }

        private string Write(string relativePath, string text)
        {
            var path = Path.Combine(_root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var path = Path.Combine(_root, "server", Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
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
    }
}
