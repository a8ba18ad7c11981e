using System.Linq;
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
