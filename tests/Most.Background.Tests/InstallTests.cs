/*
 * Checks the modification installer's steps end to end on a client built by Steps.Client. After
 * ModX is selected and Steps.Install runs, the old res_mods file is gone and ModX's file is
 * written. The patch has reached engine_config.xml, the stored record names only ModX, and the
 * returned set lists ModX's file. The selection goes into the private field through Steps.Select,
 * because the Selected setter raises its event through WPF's dispatcher.
 */
using System.IO;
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
                // A client of the server's version with the cache a full download leaves.
                server.CopyCache();
                Steps.LoadRoot();
                var client = Steps.Client(server);
                // A leftover file in res_mods, so the test can show that Install's clean-up
                // removes what was there before.
                server.Write("client/bin/1/res_mods/old.txt", "old");

                // ModX selected as the modifications view does.
                var selected = Modification.Factory.Model.Modifications.Generate();
                // Path and Patch look ModX up in the configuration for the client's realm, RU, and
                // resolve against the client's transactions.
                selected.Add(new Modification.Model.Modification
                {
                    Name = "ModX",
                    Enabled = true,
                    Package = Engine.Factory.Model.Modifications.Files.Generate(client.Configuration.Path(client.Realm, "ModX"), client.Transactions),
                    Patch = Engine.Factory.Model.Modifications.File.Generate(client.Configuration.Patch(client.Realm, "ModX"), client.Transactions)
                });
                Steps.Select(client, selected);

                var actual = Steps.Install(client);

                Assert.False(File.Exists(Path.Combine(client.Extensions.PathResMods, "old.txt")));
                Assert.Equal("x", File.ReadAllText(Path.Combine(client.Extensions.PathResMods, "gui/x.txt")));
                // The patch has to reach the engine_config.xml that Install places in res_mods.
                Assert.Contains("<mod>x</mod>", File.ReadAllText(Path.Combine(client.Extensions.PathResMods, "engine_config.xml")));
                Assert.Equal(new[] { "ModX" }, Modification.Storage.Modifications.Deserialize(client.Extensions.PathResMods, client.Extensions.PathMods).Names);
                Assert.Contains("gui/x.txt", actual.Files.ResModsActual.Keys);
            }
        }
    }
}
