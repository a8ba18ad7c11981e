/*
 * Runs the configuration workers' steps against a local ConfigurationServer, one test per worker.
 * Download fills an emptied cache that the storage then reads back. Update plans only the entries
 * the server added beyond the cached copy. Share fetches the shared files that
 * RemoveTechnicalFiles lets through. Each test first calls Steps.Start, which points Storage.Path,
 * the root URL and the service locator at that server, and the using block disposes the server at
 * the end. These steps share static state, so the assembly runs its tests one at a time.
 */
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Stubs;
using Xunit;

namespace Most.Background.Tests
{
    /// <summary>
    /// Configurations.Downloader, Updater, Shared and Loader run these steps inside their worker.
    /// </summary>
    public class ConfigurationsTests
    {
        [Fact]
        public void Download_fills_the_cache_from_the_root_document_and_Loader_reads_it()
        {
            using (var server = new ConfigurationServer())
            {
                Steps.Start(server);
                // Seeds a file in the cache so the test can show that Steps.Download's Cache.Clear
                // removes what an earlier run left behind.
                server.Write("data/.Cache/stale.txt", "stale");

                Steps.Download();

                Assert.False(File.Exists(Path.Combine(server.Cache, "stale.txt")));
                Assert.True(File.Exists(Path.Combine(server.Cache, ConfigurationServer.Version, ".Localizations")));
                Assert.True(File.Exists(Path.Combine(server.Cache, "Shared/.Transactions")));
                // The version's meta files are cached after Download, but mods/x.zip is not.
                Assert.False(File.Exists(Path.Combine(server.Cache, ConfigurationServer.Version, "mods/x.zip")));
                // Steps.Execute takes the cache lock around the plan and must release it by the
                // time Download returns, because the next Execute asserts that Lock succeeds.
                Assert.False(Configuration.Storage.Raw.Storage.Cache.Locker.IsLocked);
                var configurations = Configuration.Storage.Configurations.Deserialize();
                // Assert.Equal compares in sequence, so the keys must come back with Shared before
                // the version.
                Assert.Equal(new[] { "Shared", ConfigurationServer.Version }, configurations.Keys);
                var configuration = configurations[ConfigurationServer.Version];
                Assert.Equal(6, configuration.Transactions.Count);
                Assert.NotNull(configuration.Find("ModX"));
                Assert.NotNull(configuration.Find("ModY"));
            }
        }

        [Fact]
        public void Update_loads_only_the_new_entries_of_a_newer_server_configuration()
        {
            using (var server = new ConfigurationServer())
            {
                Steps.Start(server);
                // Starts from the cache a full download leaves, copied from the server instead of
                // produced by Download, so the only difference from the server is the entry added
                // below.
                server.CopyCache();
                Steps.LoadRoot();
                var local = Configuration.Storage.Configurations.Deserialize();
                // Adds one Load entry to the server's copy of the version, which then lists seven
                // transactions against the six the cached copy holds, so IsDifferent must report a
                // change.
                server.WriteVersion("<Load Timestamp=\"2024-01-02T00:00:00Z\" Id=\"7\" IsRequired=\"true\">news.txt</Load>");
                // The new entry's file has to exist on the server under the version folder, or its
                // Load has nothing to fetch.
                server.Write("server/cache/" + ConfigurationServer.Version + "/news.txt", "news");

                using (var host = new WebClient())
                {
                    var configurations = Web.Configurations.Load(host);
                    Assert.True(local.IsDifferent(configurations));
                    var raw = Web.Transactions.Load(host, configurations);
                    // Generate plans from both the local configurations and the server's raw
                    // transactions, and Steps.Execute runs that plan under the cache lock.
                    Steps.Execute(Engine.Factory.Model.Update.Transactions.Generate(local, raw, CancellationToken.None));
                }

                Assert.Equal("news", File.ReadAllText(Path.Combine(server.Cache, ConfigurationServer.Version, "news.txt")));
                // No request for .Localizations means the update did not fetch the unchanged meta
                // files again.
                Assert.DoesNotContain(server.Requests, request => request.EndsWith("/.Localizations"));
                // Six cached transactions plus the new entry give seven in the stored
                // configuration.
                Assert.Equal(7, Configuration.Storage.Configurations.Deserialize()[ConfigurationServer.Version].Transactions.Count);
            }
        }

        [Fact]
        public void Share_downloads_the_shared_files_but_not_the_technical_ones()
        {
            using (var server = new ConfigurationServer())
            {
                Steps.Start(server);
                // From what Download left: Shared/.Transactions, its meta files and the video.
                Steps.Download();
                // Empties the request log so that the final assertion sees only what the Shared
                // plan fetched.
                server.Requests.Clear();

                // Shared.Check; its filter is private and its worker cannot be built here.
                var raw = Configuration.Storage.Raw.Transactions.Deserialize("Shared");
                // The method's result replaces raw before the plan is generated, so only the
                // entries it keeps are planned.
                raw = (Configuration.Model.Raw.Transactions)typeof(Configurations.Shared)
                    .GetMethod("RemoveTechnicalFiles", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(RuntimeHelpers.GetUninitializedObject(typeof(Configurations.Shared)), new object[] { raw });
                Steps.Execute(Engine.Factory.Model.Shared.Transactions.Generate(raw, CancellationToken.None));

                Assert.Equal("video", File.ReadAllText(Configuration.Storage.Raw.Storage.Cache.Shared.Video.OpenerVideoPath));
                // Exactly one request, for the video, shows the filtered plan fetched nothing
                // else.
                Assert.Equal(new[] { "/cache/Shared/Video/MK.mp4" }, server.Requests);
            }
        }
    }
}
