/*
 * Each test here gets its own preset folder through the static SettingsService.Folder. The first
 * test saves a preset with LocalPresetsProvider, reads it back from disk, applies it to a client
 * built in memory, and removes it. The second puts an unreadable file in the same folder and
 * checks that listing still works. The third reads script resources out of the UI assembly and
 * fills in a calendar template. Both preset tests depend on the constructor setting the folder
 * before any SettingsService or provider is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using Most.Engine.Services;
using Most.UI.Model;
using Most.UI.Services.Presets;
using Most.UI.Services.Scripts;
using Xunit;

using RawModification = Most.Game.Model.Raw.Modification;

namespace Most.UI.Tests
{
    /// <summary>
    /// Presets as the presets page keeps them: saved under the settings folder, listed back, turned
    /// into a selection for the active client (files and enabled flags from its configuration) and
    /// deleted.
    /// </summary>
    public sealed class PresetsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets a fresh GUID folder and
        /// never sees presets saved by another test.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "presets-tests", Guid.NewGuid().ToString("N"));

        public PresetsTests()
        {
            // The folder is static state, so it is set here, before the tests build the provider
            // that reads it.
            SettingsService.Folder = _folder;
        }

        public void Dispose()
        {
            // Removal is best effort: an IOException, for example a file still in use, leaves the
            // temporary folder behind instead of failing the test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        private static Engine.Model.Client Client()
        {
            // Item "A" is the one entry the preset can match; its single path is the package path
            // the first test expects after applying.
            var item = new Configuration.Model.Item(Configuration.Model.Raw.Item.FormKind.AND, "A", true)
            {
                Items = new Configuration.Model.Items(),
                Paths = new Configuration.Model.Paths(),
                Patches = new Configuration.Model.Patches()
            };
            item.Paths.Add(null, "res_mods/a.pkg");
            var client = Engine.Model.Client.GetEmptyClient();
            // The client starts empty and gets only a configuration holding item A, so any other
            // preset name has nothing to match.
            client.Configuration = new Configuration.Model.Configuration("1.0.0.0", Configuration.Model.Raw.Item.FormKind.AND, "Root", true)
            {
                Items = new Configuration.Model.Items { item }
            };
            return client;
        }

        [Fact]
        public void SavedPresetIsListedAppliedToTheClientAndDeleted()
        {
            var provider = new LocalPresetsProvider(new SettingsService());
            var preset = new ModsPreset(new List<RawModification>
            {
                new RawModification { Name = "A", Enabled = "true" },
                new RawModification { Name = "Gone", Enabled = "true" }
            })
            { Id = Guid.NewGuid(), Name = "Base" };

            // Saving gives the preset a FilePath inside the test folder, which the asserts below
            // check on disk.
            provider.SavePreset(preset);

            Assert.True(File.Exists(preset.FilePath));
            var listed = Assert.Single(provider.LoadLocalPresets());
            Assert.Equal(preset.Id, listed.Id);
            Assert.Equal(preset.FilePath, listed.FilePath);
            Assert.True(listed.IsModificationsEquals(preset.Modifications));
            // A null list never counts as equal, even when a preset has been loaded.
            Assert.False(listed.IsModificationsEquals(null));

            // What applying the preset does to it: a selection whose files come from the client's
            // configuration; a mod the configuration no longer has comes out disabled.
            var selected = Most.Modification.Factory.Model.Modifications.Generate(((ModsPreset)listed).Modifications);
            // "A" matches the configuration item and takes its path. "Gone" has no match, so it
            // comes out disabled even though the preset stored it as enabled.
            Engine.Factory.Model.Modifications.Actual.UpdateModificationFiles(selected, Client(), true);
            var a = selected.Single(m => m.Name == "A");
            Assert.True(a.Enabled);
            Assert.Equal("res_mods/a.pkg", a.Package.Single().Path);
            Assert.False(selected.Single(m => m.Name == "Gone").Enabled);

            provider.RemovePresetFile(listed);

            Assert.False(File.Exists(preset.FilePath));
            Assert.Empty(provider.LoadLocalPresets());
        }

        [Fact]
        public void UnreadablePresetFileIsSkippedAndTheOthersListed()
        {
            var provider = new LocalPresetsProvider(new SettingsService());
            provider.SavePreset(new ModsPreset(new List<RawModification> { new RawModification { Name = "A", Enabled = "true" } }) { Name = "Good" });
            // The broken file goes into the folder that holds the good preset, taken from that
            // preset's listed FilePath, so both are read by the same listing.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(provider.LoadLocalPresets().Single().FilePath), "Broken.mtpreset"), "{ not json");

            // Exactly one preset is listed, and it is the good one, so the unreadable file was
            // skipped and did not stop the listing.
            Assert.Equal("Good", Assert.Single(provider.LoadLocalPresets()).Name);
        }

        /// <summary>
        /// The calendar's page scripts are found under the names the code reads, and the
        /// calendar layout gets its numbers put in.
        /// </summary>
        [Fact]
        public async Task CalendarScriptsAreFoundAndFilledIn()
        {
            var resources = new ResourceManager("Most.UI.Properties.Resources", typeof(ModsPreset).Assembly);
            // Each name must exist as a non-empty byte array, because the code looks these scripts
            // up by these exact names.
            foreach (var name in new[] { "js_CheckState", "js_ClickLogin", "js_HideElements", "js_HideLoginPageElements", "js_SetThemeBackground", "js_DisableBrowserShortcuts" })
            {
                Assert.NotEmpty(Assert.IsType<byte[]>(resources.GetObject(name)));
            }

            var script = await new ResourceScriptLoader().LoadScriptWithParamsAsync(
                (byte[])resources.GetObject("js_reorganiseCalendar"), "reorganizeCalendar.js",
                new Dictionary<string, object> { ["itemsPerRow"] = 11, ["rowHeight"] = 190, ["iconOffsetX"] = 11, ["iconOffsetY"] = 20, ["textOffsetX"] = 5, ["textOffsetY"] = 1 });

            // The value 11 passed as itemsPerRow appears in the text as a default expression,
            // which shows the parameters were substituted.
            Assert.Contains("|| 11;", script);
            // No template placeholder of the ${$ form is left unfilled.
            Assert.DoesNotContain("${$", script);
        }
    }
}
