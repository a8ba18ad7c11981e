using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Stubs;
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
        private readonly ConfigurationServer _server = new ConfigurationServer();

        public ModUpdateInstallTests()
        {
            Configuration.Storage.Raw.Storage.Path = _server.Data;
            Web.Host.Cache.Url = string.Empty;
            Web.Host.Initialize(null, _server.Url + "root.xml", null);
            ServiceLocator.ConfigureServices(services => services.AddSingleton(new CurrentApplication { Upgrade = new Talritra.Application.Model.Upgrade() }));
        }

        public void Dispose()
        {
            _server.Dispose();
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
            Assert.Equal("x", File.ReadAllText(file));

            // The server publishes ModX anew (a later Load of its package); the cycle finds it
            // (ModUpdateDataProvider.CheckIntraVersionUpdatesForVersionAsync) and runs the
            // configurations update (PerformIntraVersionUpdateAsync's updater).
            var package = Path.Combine(_server.Root, "server/cache", ConfigurationServer.Version, "mods/x.zip");
            File.Delete(package);
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("gui/x.txt").Open()))
            {
                writer.Write("2");
            }
            _server.WriteVersion("<Load Timestamp=\"2024-02-01T00:00:00Z\" Id=\"7\" Size=\"200\" Destination=\"RES_MODS\\VERSION\">mods/x.zip</Load>");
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
            var path = Path.Combine(_server.Root, "client");
            _server.Write("client/bin/1/res/engine_config.xml", "<engine_config.xml><customization/></engine_config.xml>");
            Directory.CreateDirectory(Path.Combine(path, "bin/1/res_mods"));
            Directory.CreateDirectory(Path.Combine(path, "bin/1/mods"));
            var client = new Engine.Model.Client(new Talritra.Model.Client
            {
                Path = path,
                Version = ConfigurationServer.Version,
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
    }
}
