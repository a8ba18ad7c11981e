using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

using ClientsFactory = Most.Engine.Factory.Model.Clients;
using ModificationsFactory = Most.Modification.Factory.Model.Modifications;
using PlatformType = Talritra.Model.PlatformType;
using Raw = Most.Game.Model.Raw;
using RawClientStorage = Most.Game.Storage.Model.Raw.Client;
using SettingsFactory = Most.Engine.Factory.Model.Settings;

namespace Most.Engine.Tests
{
    public sealed class ClientsTests : System.IDisposable
    {
        private readonly Workspace workspace = new Workspace();

        public ClientsTests()
        {
            CsisStandIn.Start();
        }

        public void Dispose()
        {
            LauncherSources.Reset();
            workspace.Dispose();
        }

        /// <summary>
        /// AppendClient.AutoDetectClients up to the clients found: Talritra.Game.Reset, then
        /// Talritra.Game.Add for each of Talritra.Game.Paths, normalised as Client.Add does.
        /// Client.Add itself adds through Application.Current.Dispatcher and can't run here, nor
        /// can a listed folder without a client: its error message is read from the WPF
        /// application's resources (Talritra.Resources).
        /// </summary>
        [Fact]
        public void AutoDetect_FindsGameCenterSteamAndCustomClients()
        {
            // Game center: its apps/mk file names the install folder.
            var gameCenter = GameClientFolder.Create(workspace, "GameCenter/Korabli", gameCenter: true);
            workspace.Write("ProgramData/TalritraGroup/GameCenter/apps/mk/korabli", gameCenter);
            Talritra.Storage.ProgramData.Path = workspace.Combine("ProgramData");
            // Steam: a library listed in libraryfolders.vdf, holding the game's manifest.
            var steam = GameClientFolder.Create(workspace, "SteamLibrary/steamapps/common/Korabli");
            workspace.Write("Steam/steamapps/libraryfolders.vdf",
                "\"libraryfolders\"\n{\n\t\"0\"\n\t{\n\t\t\"path\"\t\t\"" + workspace.Combine("SteamLibrary") + "\"\n\t}\n}\n");
            workspace.Write("SteamLibrary/steamapps/appmanifest_552990.acf", "\"AppState\"\n{\n\t\"installdir\"\t\t\"Korabli\"\n}\n");
            Talritra.Steam.Path = workspace.Combine("Steam");
            // A custom path the user added before.
            var custom = GameClientFolder.Create(workspace, "Custom/Korabli");
            Assert.NotNull(Talritra.Game.Add(custom));

            Talritra.Game.Reset();
            var found = Talritra.Game.Paths
                .Select(path => Talritra.Game.Add(Talritra.Factory.Path.Normalize(path)))
                .Where(client => client != null).ToList();

            var expected = new Dictionary<string, PlatformType>
            {
                [gameCenter] = PlatformType.TalritraGameCenter,
                [steam] = PlatformType.Steam,
                [custom] = PlatformType.Custom,
            };
            foreach (var pair in expected)
            {
                var client = Assert.Single(found, client => client.Path == pair.Key);
                Assert.Equal(pair.Value, client.Platform);
                Assert.Equal(GameClientFolder.Version, client.Version);
                Assert.Equal("RU", client.Realm);
                Assert.Equal(GameClientFolder.Versioned(pair.Key) + "/res_mods", client.Extensions.PathResMods);
            }
            Assert.True(CsisStandIn.Requests > 0);
        }

        /// <summary>
        /// Saving runs whole (Clients.Generate, then each client's file). Loading runs up to what
        /// Client.Add builds before its dispatcher: the client, its settings and its expected
        /// modifications. An engine client can't hold an expected set here (the setter notifies
        /// through the WPF dispatcher), so the saved list is given in raw form.
        /// </summary>
        [Fact]
        public void ClientList_SavedAndLoaded_KeepsClientsModificationsAndSettings()
        {
            var path = GameClientFolder.Create(workspace, "Korabli");
            var client = GameClientFolder.Detect(path);
            client.IsActive = true;
            client.Settings = SettingsFactory.Generate(new List<Raw.Setting>
                { new Raw.Setting("AutoUpdateInterval", "60000"), new Raw.Setting("DeleteModConfigurationFilesOnInstall", "False") });
            var clients = new Engine.Model.Clients { Engine.Model.Client.GetEmptyClient(), client };

            var raw = ClientsFactory.Generate(clients);
            raw[1].Modifications = new List<Raw.Modification> { new Raw.Modification { Name = "ModX", Enabled = "true" } };
            var files = raw.Select((_, i) => workspace.Combine($"client{i}.xml")).ToList();
            for (var i = 0; i < raw.Count; i++)
                RawClientStorage.Serialize(raw[i], files[i]);
            var loaded = files.Select(RawClientStorage.Deserialize).ToList();

            Assert.True(loaded[0].IsEmpty);
            Assert.False(loaded[0].IsActive);
            var reloaded = loaded[1];
            Assert.True(reloaded.IsActive);
            Assert.Equal(client.Path, reloaded.Path);
            Assert.Equal(GameClientFolder.Version, GameClientFolder.Detect(reloaded.Path).Version);
            var expected = ModificationsFactory.Generate(reloaded.Modifications);
            Assert.Equal(new[] { "ModX" }, expected.Names);
            Assert.True(expected.Single().Enabled);
            var settings = SettingsFactory.Generate(reloaded.Settings);
            Assert.Equal(60000, settings.AutoUpdateInterval);
            Assert.False(settings.DeleteModConfigurationFilesOnInstall);
        }

        [Fact]
        public void Repair_RemovesStrayPathsXmlAndPointsFirstPathAtResMods()
        {
            var path = GameClientFolder.Create(workspace, "Korabli");
            var stray = workspace.Write("Korabli/paths.xml", "<root/>");
            var paths = workspace.Write("Korabli/bin/7777/bin64/paths.xml",
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<root><Paths><Path>../../res_mods</Path><Path>../res</Path></Paths></root>");

            ClientsFactory.Repair(new Engine.Model.Clients { GameClientFolder.Detect(path) });

            Assert.False(File.Exists(stray));
            var values = XDocument.Load(paths).Root.Element("Paths").Elements("Path").Select(element => element.Value);
            Assert.Equal(new[] { "..\\res_mods", "../res" }, values);

            // The next start repairs again: a correct file stays as it is.
            var repaired = File.ReadAllBytes(paths);
            ClientsFactory.Repair(new Engine.Model.Clients { GameClientFolder.Detect(path) });
            Assert.Equal(repaired, File.ReadAllBytes(paths));
        }
    }
}
