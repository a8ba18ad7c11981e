using System.IO;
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

// The parts under test keep static state (data folder, hosts, locator).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Most.Background.Tests
{
    /// <summary>
    /// The 008 workers (013 Worker, ValueQueue, Background.Model) touch WPF types and do not run
    /// here; the tests call the steps they run, in their order.
    /// </summary>
    public static class Steps
    {
        /// <summary>
        /// The server's data folder as Storage.Path, its root document as the root URL, and the
        /// CurrentApplication the parts read from the service locator.
        /// </summary>
        public static CurrentApplication Start(ConfigurationServer server)
        {
            var application = new CurrentApplication { Upgrade = new Talritra.Application.Model.Upgrade() };
            Configuration.Storage.Raw.Storage.Path = server.Data;
            Web.Host.Cache.Url = string.Empty;
            Web.Host.Initialize(null, server.Url + "root.xml", null);
            ServiceLocator.ConfigureServices(services => services.AddSingleton(application));
            return application;
        }

        /// <summary>
        /// Host.Load: the root document picks the cache host and the setup.
        /// </summary>
        public static void LoadRoot()
        {
            using (var client = new WebClient())
            {
                Web.Host.Load(client);
            }
        }

        /// <summary>
        /// Downloader.Download: clear the cache, fetch the index and each version's entries, plan
        /// and run them.
        /// </summary>
        public static void Download()
        {
            LoadRoot();
            Configuration.Storage.Raw.Storage.Cache.Clear();
            Web.Configurations.DownloadAsync(CancellationToken.None).Wait();
            var configurations = Configuration.Storage.Raw.Configurations.Deserialize();
            var transactions = Web.Transactions.DownloadAsync(configurations, CancellationToken.None).Result;
            Execute(Engine.Factory.Model.Download.Transactions.Generate(transactions, CancellationToken.None));
        }

        /// <summary>
        /// A client of the server's version (bin/1 holds res/engine_config.xml, res_mods and mods)
        /// with the cached configuration and no modification selected yet.
        /// </summary>
        public static Engine.Model.Client Client(ConfigurationServer server)
        {
            var path = Path.Combine(server.Root, "client");
            server.Write("client/bin/1/res/engine_config.xml", "<engine_config.xml><customization/></engine_config.xml>");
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
            client.Modifications = new Engine.Model.Modifications { Client = client };
            return client;
        }

        /// <summary>
        /// The selection as the modifications view leaves it. The Selected setter raises its event
        /// through WPF's dispatcher, so the set goes into its field.
        /// </summary>
        public static void Select(Engine.Model.Client client, Modification.Model.Modifications selected)
        {
            typeof(Engine.Model.Modifications).GetField("selected", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(client.Modifications, selected);
        }

        /// <summary>
        /// Modifications.Installer.Install: clean-up, plan, run under the cache lock; Selected.Apply
        /// ends in Actual.Generate, the record of the installed set.
        /// </summary>
        public static Modification.Model.Modifications Install(Engine.Model.Client client)
        {
            Assert.Empty(Engine.Storage.Modifications.CleanUpFolder(client, CancellationToken.None));
            Execute(Engine.Factory.Model.Install.Transactions.Generate(client, CancellationToken.None));
            return Engine.Factory.Model.Modifications.Actual.Generate(client.Modifications.Selected, client.Extensions.PathResMods, client.Extensions.PathMods);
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
    }
}
