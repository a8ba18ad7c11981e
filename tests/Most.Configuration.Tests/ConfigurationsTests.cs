/*
 * Tests the configuration storage against a cache written by hand. Deserialize reads the index and
 * each version's files and checks the transaction count against the index, and Actual builds a
 * copy for one realm. Serialize writes configurations that read back equal. Each test gets its own
 * temp folder, which the constructor makes the working directory and Dispose restores and deletes.
 * UseRoot then points the static Storage.Path at a subfolder by relative name, and because that
 * path and the working directory are process-wide, the assembly disables parallel tests.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

using GameAction = Most.Game.Model.HashCodeRules.Action;
using RawStorage = Most.Configuration.Storage.Raw.Storage;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Most.Configuration.Tests
{
    /// <summary>
    /// The jobs run against a hand-made cache in a temp folder. Storage.Path is static (the registry
    /// gives it on Windows), so the tests set it and never run in parallel. Talritra.Factory.Path
    /// trims a leading '/', so the temp folder becomes the working directory and Storage.Path is
    /// relative to it.
    /// </summary>
    public sealed class ConfigurationsTests : IDisposable
    {
        private const string Version = "1.0.0.0";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh temp folder.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory("most-configuration-").FullName;
        /// <summary>
        /// Captured before the constructor changes it, so Dispose can put it back.
        /// </summary>
        private readonly string workingDirectory = Environment.CurrentDirectory;

        public ConfigurationsTests()
        {
            Environment.CurrentDirectory = root;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = workingDirectory;
            // An IOException while deleting the temp folder is ignored so that cleanup cannot fail
            // a test.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        /// <summary>
        /// Creates root/name, sets Storage.Path to the relative name, and returns the path of the
        /// .Cache folder inside it, which this method does not create. Calling it a second time
        /// moves storage to a new folder, which the Serialize tests use to write beside the
        /// hand-made cache.
        /// </summary>
        private string UseRoot(string name)
        {
            var path = Path.Combine(root, name);
            Directory.CreateDirectory(path);
            RawStorage.Path = name;
            return Path.Combine(path, ".Cache");
        }

        /// <summary>
        /// Writes one version's cache under hand/.Cache: an index that claims indexedTransactions
        /// transactions, plus the version's transactions, configuration, localizations, additions
        /// and updates files. The default of 3 matches the three entries written to .Transactions,
        /// and any other count makes Deserialize refuse the cache.
        /// </summary>
        private string MakeCache(int indexedTransactions = 3)
        {
            var cache = UseRoot("hand");
            var folder = Path.Combine(cache, Version);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(cache, ".Configurations"),
                $"<Configurations><Configuration Version=\"{Version}\" Transactions=\"{indexedTransactions}\"><Releases><Release Realm=\"RU\">2020-01-01T00:00:00Z</Release></Releases></Configuration></Configurations>");
            File.WriteAllText(Path.Combine(folder, ".Transactions"),
                $"<Configuration Version=\"{Version}\"><Transactions>" +
                "<Load Timestamp=\"2024-01-01T00:00:00Z\" Id=\"1\" IsRequired=\"true\">.Configuration</Load>" +
                "<Load Timestamp=\"2024-01-01T00:00:01Z\" Id=\"2\" Size=\"1234\" Destination=\"RES_MODS\\VERSION\">mods/x.zip</Load>" +
                "<Remove Timestamp=\"2024-01-01T00:00:02Z\">mods/old.zip</Remove></Transactions></Configuration>");
            // One OR group holds ModX, which has a default path and a RU path, and ModY, which has
            // only a BY path. The hash rule gives gui action 1, which reads back as CheckName.
            File.WriteAllText(Path.Combine(folder, ".Configuration"),
                $"<Configuration Version=\"{Version}\" Name=\"Root\"><Items><Item Name=\"Group\" Kind=\"OR\"><Items>" +
                "<Item Name=\"ModX\" Enabled=\"true\"><Paths><Path>mods/x.zip</Path><Path Realm=\"RU\">mods/x_ru.zip</Path></Paths></Item>" +
                "<Item Name=\"ModY\"><Paths><Path Realm=\"BY\">mods/y.zip</Path></Paths></Item>" +
                "</Items></Item></Items><HashCodeRules><File Name=\"gui\" Action=\"1\"/></HashCodeRules></Configuration>");
            // Root and both mods get localized names, but Group gets none, and the Actual test
            // shows Group is still kept.
            File.WriteAllText(Path.Combine(folder, ".Localizations"),
                $"<Configuration Version=\"{Version}\"><Items>" +
                "<Item Name=\"Root\"><Localizations><Localization Language=\"ru-RU\" Name=\"Корень\"/></Localizations></Item>" +
                "<Item Name=\"ModX\" Author=\"a\"><Localizations><Localization Language=\"ru-RU\" Name=\"Мод Икс\"/><Localization Language=\"en-EN\" Name=\"Mod X\"/></Localizations></Item>" +
                "<Item Name=\"ModY\"><Localizations><Localization Language=\"ru-RU\" Name=\"Мод Игрек\"/></Localizations></Item>" +
                "</Items></Configuration>");
            File.WriteAllText(Path.Combine(folder, ".Additions"),
                $"<Configuration Version=\"{Version}\"><Additions><Addition Modifications=\"ModX;ModY\" From=\"a.xml\" To=\"b.xml\"/></Additions></Configuration>");
            // Two updates in different months, with ModX listed as updated. The later update is
            // the one Deserialize takes as the date.
            File.WriteAllText(Path.Combine(folder, ".Updates"),
                "<Configuration><Updates>" +
                "<Update UpdateDateTimeString=\"01.02.2024 00:00:00\"><Localizations><UpdateLocalization Language=\"ru-RU\">old</UpdateLocalization></Localizations></Update>" +
                "<Update UpdateDateTimeString=\"05.03.2024 14:07:09\"><Localizations><UpdateLocalization Language=\"ru-RU\">new</UpdateLocalization></Localizations></Update>" +
                "</Updates><UpdatedModifications><Mod Name=\"ModX\" State=\"Updated\"/></UpdatedModifications></Configuration>");
            return cache;
        }

        [Fact]
        public void Deserialize_LoadsVerifiedCacheAndActualConfigurationForRealm()
        {
            MakeCache();

            var configurations = Storage.Configurations.Deserialize();

            var loaded = configurations[Version];
            Assert.Equal(3, loaded.Transactions.Count);
            // ModX has no BY path, so BY falls back to its path without a realm, while ModY's only
            // path is the BY one.
            Assert.Equal(new[] { "mods/x.zip" }, loaded.Path("BY", "ModX"));
            Assert.Equal(new[] { "mods/y.zip" }, loaded.Path("BY", "ModY"));
            Assert.Equal(2, loaded.Updates.Count);
            Assert.Equal(GameAction.CheckName, loaded.HashCodeRules["gui"]);
            // readme.txt is in none of the file's rules, yet looking it up gives Exclude.
            Assert.Equal(GameAction.Exclude, loaded.HashCodeRules["readme.txt"]);
            // CompleteSet holds the names from the Additions entry's semicolon-separated list.
            Assert.True(loaded.Additions.CompleteSet.SetEquals(new[] { "ModX", "ModY" }));

            // RU is released; the group without a .Localizations entry is kept, ModY (BY only) dropped.
            var actual = configurations.Actual("RU");
            // The copy's update notes are its own: removing one leaves the loaded configuration's.
            var notes = actual.Updates.Values.Single(u => u.UpdateDateTime.Month == 3);
            Assert.Equal("new", notes["ru-RU"].HTML);
            notes.Remove("ru-RU");
            Assert.Equal("new", loaded.Updates.Values.Single(u => u.UpdateDateTime.Month == 3)["ru-RU"].HTML);
            // For RU, ModX's realm-specific path replaces the default one.
            Assert.Equal(new[] { "mods/x_ru.zip" }, actual.Path("RU", "ModX"));
            Assert.NotNull(actual.Find("Group"));
            Assert.Null(actual.Find("ModY"));
            Assert.Equal("Мод Икс", actual.Find("ModX").Localization.GetLocalizedName("ru-RU"));
            Assert.Equal("Корень", actual.Localization.GetLocalizedName("ru-RU"));
            // The index has no Release for BY, so there is no actual configuration for it.
            Assert.Null(configurations.Actual("BY"));
        }

        [Fact]
        public void VersionWithoutUpdatesFile_IsStoredAndCopiedForRealm()
        {
            // Removing .Updates before loading leaves the configuration with no update notes, and
            // the test checks it can still be written and read back.
            File.Delete(Path.Combine(MakeCache(), Version, ".Updates"));
            var loaded = Storage.Configurations.Deserialize();
            // Switches storage to a new folder, so Serialize writes there and the next Deserialize
            // reads that output instead of the hand-made cache.
            UseRoot("stored");

            Storage.Configurations.Serialize(loaded);
            var actual = Storage.Configurations.Deserialize().Actual("RU");

            // Accepts either null or an empty collection for the missing updates.
            Assert.True(actual.Updates == null || actual.Updates.Count == 0);
            Assert.NotNull(actual.Find("ModX"));
        }

        [Fact]
        public void Deserialize_RefusesTransactionCountDifferentFromIndex()
        {
            // The index claims four transactions while .Transactions holds three.
            MakeCache(indexedTransactions: 4);

            // Record.Exception returns what the call threw instead of letting the exception fail
            // the test.
            var refused = Record.Exception(() => Storage.Configurations.Deserialize());

            // CountBroken reads its message through Talritra.Resources (WPF Application.Current); where
            // WPF is missing, that lookup fails inside CountBroken's constructor instead.
            if (refused is FileNotFoundException missing && missing.FileName.StartsWith("PresentationFramework"))
                Assert.Contains(typeof(CountBroken).FullName + "..ctor", missing.StackTrace);
            else
                Assert.IsType<CountBroken>(refused);
        }

        [Fact]
        public void Serialize_StoresConfigurationsThatReadBackEqual()
        {
            MakeCache();
            var original = Storage.Configurations.Deserialize();
            var stored = UseRoot("stored");

            Storage.Configurations.Serialize(original);
            var copy = Storage.Configurations.Deserialize();

            // Serialize writes a .Updates file for the version.
            Assert.True(File.Exists(Path.Combine(stored, Version, ".Updates")));
            var expected = original[Version];
            var actual = copy[Version];
            Assert.True(expected.Releases.Equals(actual.Releases));
            Assert.Equal(expected.Transactions.Select(t => t.Path), actual.Transactions.Select(t => t.Path));
            Assert.Equal(expected.Path("RU", "ModX"), actual.Path("RU", "ModX"));
            Assert.Equal(expected.Path("BY", "ModX"), actual.Path("BY", "ModX"));
            Assert.Equal(expected.Names, actual.Names);
            Assert.Equal("Корень", actual.Localization.GetLocalizedName("ru-RU"));
            Assert.Equal("Mod X", actual.Find("ModX").Localization.GetLocalizedName("en-EN"));
            // Both key lists are sorted first, so the check does not depend on the order Updates
            // keeps.
            Assert.Equal(expected.Updates.Keys.OrderBy(k => k), actual.Updates.Keys.OrderBy(k => k));
            Assert.Equal("new", actual.Updates.Values.Single(u => u.UpdateDateTime.Month == 3)["ru-RU"].HTML);
            Assert.Equal("ModX", actual.Updates.UpdatedModifications.Single().Name);
            Assert.True(actual.Additions.CompleteSet.SetEquals(expected.Additions.CompleteSet));
        }

        [Fact]
        public void Deserialize_KeepsUnseenModificationsFromSavedListAndTakesLatestUpdate()
        {
            var cache = MakeCache();
            // The saved list marks ModX and ModY as unseen and carries a date older than the
            // newest update in .Updates.
            File.WriteAllText(Path.Combine(cache, Version, "updatedModifications.json"),
                "{\"UnseenUpdatedModifications\":{\"ModX\":1,\"ModY\":1},\"UpdatedModifications\":{\"ModX\":1}," +
                $"\"Version\":\"{Version}\",\"DateTime\":\"01.01.2024 00:00:00\"}}");

            var info = Storage.Configurations.Deserialize().UpdatedModifications;

            // The date comes from the newest entry in .Updates, not from the saved file.
            Assert.Equal("05.03.2024 14:07:09", info.DateTime);
            Assert.Equal(Model.UpdatedModifications.UpdatedModificationState.Updated, info.UnseenUpdatedModifications["ModX"]);
            // ModY stays unseen even though .Updates lists only ModX, so unseen entries from the
            // saved list are kept.
            Assert.True(info.UnseenUpdatedModifications.ContainsKey("ModY"));
        }
    }
}
