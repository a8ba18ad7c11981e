using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using Most.Background.Tests;
using Stubs;
using Xunit;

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
            Steps.Start(_server);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void AfterTheUpdateTheInstallStepPutsTheNewVersionIntoTheClient()
        {
            // A full download, then ModX, as the page's factory makes it, installed in a client of
            // that version.
            Steps.Download();
            var client = Steps.Client(_server);
            var selected = Modification.Factory.Model.Modifications.Generate();
            selected.Add(Factories.ModificationsItemFactory.Generate(client.Realm, client.Transactions, client.Configuration.Find("ModX")));
            Steps.Select(client, selected);
            Steps.Install(client);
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
                Steps.Execute(Engine.Factory.Model.Update.Transactions.Generate(Configuration.Storage.Configurations.Deserialize(), updates, CancellationToken.None));
            }

            // Then the modifications state the manager now sets, Install, runs the installer on
            // the current selection. (The configurations reload before it, on application Done,
            // rebuilds the selection through WPF's dispatcher; ModX's package path is unchanged.)
            Steps.Install(client);

            Assert.Equal("2", File.ReadAllText(file));
            Assert.Equal(new[] { "ModX" }, Modification.Storage.Modifications.Deserialize(client.Extensions.PathResMods, client.Extensions.PathMods).Names);
        }
    }
}
