using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

using InstallTransaction = Most.Engine.Factory.Model.Install.Transaction;
using ModificationsFactory = Most.Engine.Factory.Model.Modifications;
using RawStorage = Most.Configuration.Storage.Raw.Storage;

namespace Most.Engine.Tests
{
    public sealed class ModificationsTests : System.IDisposable
    {
        private readonly Workspace workspace = new Workspace();
        private readonly string path;
        private readonly string resMods;
        private readonly string mods;

        public ModificationsTests()
        {
            CsisStandIn.Start();
            path = GameClientFolder.Create(workspace, "Korabli");
            // Both paths sit under the build folder bin/7777, the same strings the engine's
            // Extensions paths give, so assertions can compare them directly.
            resMods = GameClientFolder.Versioned(path) + "/res_mods";
            mods = GameClientFolder.Versioned(path) + "/mods";
        }

        public void Dispose() => workspace.Dispose();

        /// <summary>
        /// A hand-made cache (version 0.13.0.0, released for RU): ModX (package mods/x.zip into
        /// res_mods, patch patches/x.xml), ModY (package mods/y.zip into mods), an addition for ModX
        /// alone, and keep.txt marked ExcludeButShowAsUnidentified.
        /// </summary>
        private Most.Configuration.Model.Configuration LoadConfiguration()
        {
            var version = GameClientFolder.Version;
            var cache = workspace.Combine("Storage/.Cache");
            var folder = $"{cache}/{version}";
            // The storage root is static and has to be set before Deserialize below, which reads
            // the cache from the .Cache folder beneath it.
            RawStorage.Path = workspace.Combine("Storage");
            // The index holds one configuration, for the client's version and released for RU, the
            // realm Actual is asked for below.
            workspace.Write("Storage/.Cache/.Configurations",
                $"<Configurations><Configuration Version=\"{version}\" Transactions=\"5\"><Releases><Release Realm=\"RU\">2020-01-01T00:00:00Z</Release></Releases></Configuration></Configurations>");
            // The install plan reads Size and Destination from these entries: x.zip goes to
            // RES_MODS and y.zip to MODS, which the Unpack assertions check, and x.zip's Size 1234
            // shows up again on its Load.
            workspace.Write($"Storage/.Cache/{version}/.Transactions",
                $"<Configuration Version=\"{version}\"><Transactions>" +
                "<Load Timestamp=\"2024-01-01T00:00:00Z\" Id=\"1\" IsRequired=\"true\">.Configuration</Load>" +
                "<Load Timestamp=\"2024-01-01T00:00:01Z\" Id=\"2\" Size=\"1234\" Destination=\"RES_MODS\\VERSION\">mods/x.zip</Load>" +
                "<Load Timestamp=\"2024-01-01T00:00:02Z\" Id=\"3\" Size=\"20\" Destination=\"MODS\\VERSION\">mods/y.zip</Load>" +
                "<Load Timestamp=\"2024-01-01T00:00:03Z\" Id=\"4\" Size=\"5\">patches/x.xml</Load>" +
                "<Load Timestamp=\"2024-01-01T00:00:04Z\" Id=\"5\" IsRequired=\"true\">additions/x.xml</Load>" +
                "</Transactions></Configuration>");
            // ModX and ModY sit in one AND group. Only ModX has a patch, so the install plan ends
            // with a single PatchUp. The HashCodeRules entry is the keep.txt rule that the
            // clean-up test depends on.
            workspace.Write($"Storage/.Cache/{version}/.Configuration",
                $"<Configuration Version=\"{version}\" Name=\"Root\"><Items><Item Name=\"Group\" Kind=\"AND\"><Items>" +
                "<Item Name=\"ModX\" Enabled=\"true\"><Paths><Path Realm=\"RU\">mods/x.zip</Path></Paths><Patches><Patch Realm=\"RU\">patches/x.xml</Patch></Patches></Item>" +
                "<Item Name=\"ModY\" Enabled=\"true\"><Paths><Path Realm=\"RU\">mods/y.zip</Path></Paths></Item>" +
                "</Items></Item></Items><HashCodeRules><File Name=\"keep.txt\" Action=\"0\"/></HashCodeRules></Configuration>");
            workspace.Write($"Storage/.Cache/{version}/.Localizations",
                $"<Configuration Version=\"{version}\"><Items>" +
                "<Item Name=\"ModX\"><Localizations><Localization Language=\"ru-RU\" Name=\"X\"/></Localizations></Item>" +
                "<Item Name=\"ModY\"><Localizations><Localization Language=\"ru-RU\" Name=\"Y\"/></Localizations></Item>" +
                "</Items></Configuration>");
            // The addition names ModX alone, so it is copied only when ModX is in the selected
            // set.
            workspace.Write($"Storage/.Cache/{version}/.Additions",
                $"<Configuration Version=\"{version}\"><Additions><Addition Modifications=\"ModX\" From=\"additions/x.xml\" To=\"x.xml\"/></Additions></Configuration>");
            return Most.Configuration.Storage.Configurations.Deserialize().Actual("RU");
        }

        /// <summary>
        /// Actual.Uninstall without its WPF steps: both folders cleared (as UninstallFromFolder
        /// does), then the state Selected.Apply writes through Actual.Generate for the reset set (a
        /// new empty one: Reset and Apply's set swaps notify through the WPF dispatcher).
        /// </summary>
        [Fact]
        public void Uninstall_RemovesInstalledContentAndEmptiesTheStateFile()
        {
            // The files match the state file's Files and ModsFiles entries in name and size: 10
            // and 3 bytes.
            workspace.Write("Korabli/bin/7777/res_mods/gui/a.png", "0123456789");
            workspace.Write("Korabli/bin/7777/mods/x/y.py", "abc");
            workspace.Write("Korabli/bin/7777/res_mods/Korabli.Most.Modifications.config",
                "<Client Timestamp=\"2024-01-01T00:00:00Z\"><Modifications><Modification Name=\"ModX\" Enabled=\"true\"/></Modifications>" +
                "<Files><File Name=\"gui/a.png\" Size=\"10\"/></Files><ModsFiles><File Name=\"x/y.py\" Size=\"3\"/></ModsFiles></Client>");
            var extensions = GameClientFolder.Detect(path).Extensions;
            var installed = Modification.Storage.Modifications.Deserialize(extensions.PathResMods, extensions.PathMods);
            Assert.Equal(new[] { "ModX" }, installed.Names);

            Assert.Empty(Talritra.Storage.Folder.Clear(extensions.PathResMods));
            Assert.Empty(Talritra.Storage.Folder.Clear(extensions.PathMods));
            // The modification set is empty. The folder assertions below show that Generate then
            // leaves res_mods empty, so a fresh read finds no installed mods.
            var actual = ModificationsFactory.Actual.Generate(Modification.Factory.Model.Modifications.Generate(), extensions.PathResMods, extensions.PathMods);

            Assert.Empty(actual);
            Assert.Empty(Directory.GetFileSystemEntries(resMods));
            Assert.Empty(Directory.GetFileSystemEntries(mods));
            Assert.Empty(Modification.Storage.Modifications.Deserialize(resMods, mods));
        }

        /// <summary>
        /// Install.Transactions.Generate reads client.Modifications.Selected, which an engine
        /// client can't hold here (the set setters notify through the WPF dispatcher). Planned here
        /// per mod as Generate does, with the files Modifications.Build gives each mod.
        /// </summary>
        [Fact]
        public void InstallPlan_LoadsUnpacksIntoTheNamedFolderPatchesAndAddsTheAddition()
        {
            var client = GameClientFolder.Detect(path);
            client.Configuration = LoadConfiguration();
            // Only the host base matters here: Combine appends the version, which gives the prefix
            // the Load URLs are checked against.
            Web.Host.Initialize("http://127.0.0.1:9/cache", null, null);
            var url = Web.Host.Combine(client.Version);
            var cache = RawStorage.Cache.Combine(client.Version);
            // Additions.Generate receives this set, and having ModX in it is what produces the one
            // Copy.
            var selected = new Dictionary<string, Modification.Model.Modification>();
            var transactions = new Engine.Model.Transactions();
            foreach (var name in new[] { "ModX", "ModY" })
            {
                // Package and patch come from the realm's Path and Patch entries, joined with
                // client.Transactions, which carries the Load sizes. ModY has no Patch, and as the
                // single PatchUp shows, Patch.Generate adds nothing for it.
                var package = ModificationsFactory.Files.Generate(client.Configuration.Path(client.Realm, name), client.Transactions);
                var patch = ModificationsFactory.File.Generate(client.Configuration.Patch(client.Realm, name), client.Transactions);
                selected[name] = new Modification.Model.Modification { Name = name, Enabled = true, Package = package, Patch = patch };
                InstallTransaction.Package.Generate(url, cache, mods, resMods, name, package, transactions, CancellationToken.None);
                InstallTransaction.Patch.Generate(url, cache, client.Extensions.Path, resMods, name, patch, transactions, CancellationToken.None);
            }
            InstallTransaction.Additions.Generate(url, cache, resMods, client.Configuration.Additions, selected, transactions, CancellationToken.None);

            // The sorted list is returned, so it has to be reassigned. In it, all Loads come
            // first, then the Copy, the Unpacks and finally the PatchUp.
            transactions = transactions.SortItems();

            // There are three Loads: x.zip, its patch and y.zip. The addition gets no Load of its
            // own and is copied straight from the cache.
            Assert.Equal(new[] { typeof(Engine.Model.Load), typeof(Engine.Model.Load), typeof(Engine.Model.Load), typeof(Engine.Model.Copy),
                typeof(Engine.Model.Unpack), typeof(Engine.Model.Unpack), typeof(Engine.Model.PatchUp) },
                transactions.Select(transaction => transaction.GetType()));
            var loads = transactions.OfType<Engine.Model.Load>().ToList();
            Assert.Equal(new[] { cache + "/mods/x.zip", cache + "/patches/x.xml", cache + "/mods/y.zip" }, loads.Select(load => load.Path));
            Assert.Equal(("http://127.0.0.1:9/cache/0.13.0.0/mods/x.zip", 1234L), (loads[0].Url, loads[0].Size));
            var addition = transactions.OfType<Engine.Model.Copy>().Single();
            Assert.Equal((cache + "/additions/x.xml", resMods + "/x.xml"), (addition.From, addition.Path));
            // x.zip unpacks into res_mods and y.zip into mods, as their Destination attributes
            // say.
            Assert.Equal(new[] { (cache + "/mods/x.zip", resMods), (cache + "/mods/y.zip", mods) },
                transactions.OfType<Engine.Model.Unpack>().Select(unpack => (unpack.From, unpack.To)));
            var patchUp = transactions.OfType<Engine.Model.PatchUp>().Single();
            // The patch is applied against the build folder and writes into res_mods.
            Assert.Equal((GameClientFolder.Versioned(path), resMods), (patchUp.ClientPath, patchUp.ModsPath));
        }

        [Fact]
        public void CleanUpFolder_KeepsUnidentifiedRuleFilesAndModConfigsUnlessAsked()
        {
            var client = GameClientFolder.Detect(path);
            client.Configuration = LoadConfiguration();
            // Because this is false, the first clean-up keeps mod configuration files under mods.
            client.Settings = new Engine.Model.Settings { DeleteModConfigurationFilesOnInstall = false };
            workspace.Write("Korabli/bin/7777/res_mods/gui/a.png", "a");
            workspace.Write("Korabli/bin/7777/res_mods/keep.txt", "k");
            workspace.Write("Korabli/bin/7777/mods/configs/mod.cfg", "c");
            workspace.Write("Korabli/bin/7777/mods/x/y.py", "y");

            // Both folders are emptied except for keep.txt, which the HashCodeRules mark, and
            // mods/configs. gui/a.png and x/y.py are removed, along with the gui and x folders
            // left empty.
            var uncleared = Storage.Modifications.CleanUpFolder(client, CancellationToken.None);

            Assert.Empty(uncleared);
            Assert.Equal(new[] { resMods + "/keep.txt" }, Files(resMods));
            Assert.Equal(new[] { mods + "/configs/mod.cfg" }, Files(mods));
            Assert.Empty(Directory.GetDirectories(resMods));

            uncleared = Storage.Modifications.CleanUpFolder(client, true);

            Assert.Empty(uncleared);
            Assert.Equal(new[] { resMods + "/keep.txt" }, Files(resMods));
            Assert.Empty(Directory.GetFileSystemEntries(mods));
        }

        /// <summary>
        /// Backslashes are turned into '/' so that results on Windows compare with the '/'-joined
        /// resMods and mods paths.
        /// </summary>
        private static IEnumerable<string> Files(string folder)
            => Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(file => file.Replace('\\', '/'));
    }
}
