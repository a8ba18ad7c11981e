using System.IO;
using System.Reflection;
using System.Threading;
using Stubs;
using Xunit;

namespace Most.Background.Tests
{
    public class InstallTests
    {
        [Fact]
        public void Install_unpacks_patches_and_records_the_selected_modification()
        {
            using (var server = new ConfigurationServer())
            {
                Steps.Start(server);
                // A client of the server's version (bin/1 holds res/engine_config.xml, res_mods and
                // mods) with the cache a full download leaves.
                server.CopyCache();
                server.Write("client/bin/1/res/engine_config.xml", "<engine_config.xml><customization/></engine_config.xml>");
                server.Write("client/bin/1/res_mods/old.txt", "old");
                Directory.CreateDirectory(Path.Combine(server.Root, "client/bin/1/mods"));
                using (var host = new System.Net.WebClient())
                {
                    Web.Host.Load(host);
                }
                var client = new Engine.Model.Client(new Talritra.Model.Client
                {
                    Path = Path.Combine(server.Root, "client"),
                    Version = ConfigurationServer.Version,
                    Realm = "RU",
                    Executables = new Talritra.Model.Executables(),
                    Runner = new Talritra.Model.Executable(),
                    Extensions = new Talritra.Model.Extensions { Path = Path.Combine(server.Root, "client/bin/1") }
                });
                client.Configuration = Configuration.Storage.Configurations.Deserialize().Actual("RU");

                // ModX selected as the modifications view does. The Selected setter raises its
                // event through WPF's dispatcher, so the set goes into its field.
                var selected = Modification.Factory.Model.Modifications.Generate();
                selected.Add(new Modification.Model.Modification
                {
                    Name = "ModX",
                    Enabled = true,
                    Package = Engine.Factory.Model.Modifications.Files.Generate(client.Configuration.Path(client.Realm, "ModX"), client.Transactions),
                    Patch = Engine.Factory.Model.Modifications.File.Generate(client.Configuration.Patch(client.Realm, "ModX"), client.Transactions)
                });
                client.Modifications = new Engine.Model.Modifications { Client = client };
                typeof(Engine.Model.Modifications).GetField("selected", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(client.Modifications, selected);

                // Modifications.Installer.Install; Selected.Apply ends in Actual.Generate.
                Assert.Empty(Engine.Storage.Modifications.CleanUpFolder(client, CancellationToken.None));
                Steps.Execute(Engine.Factory.Model.Install.Transactions.Generate(client, CancellationToken.None));
                var actual = Engine.Factory.Model.Modifications.Actual.Generate(selected, client.Extensions.PathResMods, client.Extensions.PathMods);

                Assert.False(File.Exists(Path.Combine(client.Extensions.PathResMods, "old.txt")));
                Assert.Equal("x", File.ReadAllText(Path.Combine(client.Extensions.PathResMods, "gui/x.txt")));
                Assert.Contains("<mod>x</mod>", File.ReadAllText(Path.Combine(client.Extensions.PathResMods, "engine_config.xml")));
                Assert.Equal(new[] { "ModX" }, Modification.Storage.Modifications.Deserialize(client.Extensions.PathResMods, client.Extensions.PathMods).Names);
                Assert.Contains("gui/x.txt", actual.Files.ResModsActual.Keys);
            }
        }
    }
}
