/*
 * Tests how game clients are found: from an added folder, through the Steam library and
 * app-manifest files, and how preferences and engine config give the realm and version. Isolate
 * moves every global lookup location into the temp folder and clears cached game state, so the
 * tests don't see the machine's real installs.
 */
using System.IO;
using Talritra.Model;
using Xunit;

namespace Talritra.Tests
{
    public class DetectionTests
    {
        /// <summary>
        /// Must run before any call to Game.
        /// </summary>
        private static void Isolate(TempFolder folder)
        {
            Storage.ProgramData.Path = Path.Combine(folder.Path, "programdata");
            Steam.Path = Path.Combine(folder.Path, "steam");
            // Version lookups read this local file instead of a remote service; clearing
            // IsInitialized forces the login to be read again.
            CSIS.Address = folder.Write("csis.xml", "<cluster><version>0.12.5.7666</version></cluster>");
            TalritraGameCenter.Login.IsInitialized = false;
            // Clears the clients detected so far.
            Game.Reset();
        }

        [Fact]
        public void AddedFolderIsDetectedAndFoundAgainByAnySpellingOfItsPath()
        {
            using var folder = new TempFolder();
            Isolate(folder);
            string path = folder.WriteClient("game");

            Client client = Game.Add(path);

            Assert.NotNull(client);
            Assert.Equal(PlatformType.Custom, client.Platform);
            // The client keeps the normalized form of its path.
            Assert.Equal(Factory.Path.Normalize(path), client.Path);
            Assert.Equal("0.12.5.7666", client.Version);
            Assert.True(Directory.Exists(client.Extensions.PathResMods));

            Game.Reset();
            // Even after Reset, the trailing-slash spelling of the path returns the very same
            // Client object.
            Assert.Same(client, Game.Add(path + "/"));
        }

        [Fact]
        public void SteamInstallIsFoundThroughLibraryFoldersAndAppManifest()
        {
            using var folder = new TempFolder();
            Isolate(folder);
            string library = Path.Combine(folder.Path, "library");
            // Two library entries are listed; only the first one has the app manifest that leads
            // to the game.
            folder.Write("steam/steamapps/libraryfolders.vdf",
                "\"libraryfolders\"\n{\n\t\"0\"\n\t{\n\t\t\"path\"\t\t\"" + library + "\"\n\t}\n\t\"1\"\n\t{\n\t\t\"path\"\t\t\"elsewhere\"\n\t}\n}\n");
            // The manifest's installdir names the folder under steamapps/common.
            folder.Write("library/steamapps/appmanifest_552990.acf",
                "\"AppState\"\n{\n\t\"appid\"\t\t\"552990\"\n\t\"installdir\"\t\t\"Korabli\"\n}\n");
            string game = folder.WriteClient("library/steamapps/common/Korabli");
            folder.Write("library/steamapps/common/Korabli/preferences.xml",
                "<root><scriptsPreferences><customization><currentRealm> ru </currentRealm></customization></scriptsPreferences></root>");

            // Only the library holding the manifest yields a path.
            Assert.Equal(new[] { Factory.Path.Normalize(game) }, Steam.Korabli.Paths);

            Client client = Assert.Single(Steam.Korabli.Clients);
            Assert.Equal(PlatformType.Steam, client.Platform);
            // The realm is trimmed and upper-cased: " ru " becomes "RU".
            Assert.Equal("RU", client.Realm);
        }

        [Fact]
        public void PreferencesAndEngineConfigGiveRealmAndVersion()
        {
            using var folder = new TempFolder();
            folder.Write("preferences.xml", "<root><currentRealm>ru</currentRealm><clientVersion>0, 12, 5, 7666</clientVersion></root>");
            folder.Write("res/engine_config.xml", "<engine><customization><currentRealm>na</currentRealm></customization></engine>");

            Model.Preferences preferences = Storage.Game.Preferences.Load(folder.Path);

            Assert.Equal("RU", preferences.Realm);
            // The comma-separated clientVersion comes back in dotted form.
            Assert.Equal("0.12.5.7666", preferences.Version);
            // The engine config supplies its own realm, also upper-cased: na becomes NA.
            Assert.Equal("NA", Storage.Game.EngineConfig.Load(folder.Path).Realm);
            // A folder without preferences.xml gives null.
            Assert.Null(Storage.Game.Preferences.Load(Path.Combine(folder.Path, "res")));
        }
    }
}
