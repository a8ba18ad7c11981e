/*
 * Checks that SettingsService creates its JSON file with defaults, reloads what SaveSettings
 * wrote, and falls back to defaults when the file is damaged. SettingsService.Folder is static and
 * is repointed to each test's workspace; the assembly-wide ban on parallel tests keeps the tests
 * from clashing over it.
 */
using System.IO;
using Xunit;

using SettingsService = Most.Engine.Services.SettingsService;

namespace Most.Engine.Tests
{
    public sealed class SettingsServiceTests : System.IDisposable
    {
        private readonly Workspace workspace = new Workspace();
        private readonly string file;

        public SettingsServiceTests()
        {
            SettingsService.Folder = workspace.Combine("Most");
            file = Path.Combine(SettingsService.Folder, "settings_mk.json");
        }

        public void Dispose() => workspace.Dispose();

        [Fact]
        public void Settings_StartWithDefaults_AndReloadWhatWasSaved()
        {
            var service = new SettingsService();
            // Constructing the service is enough to write the file when none exists yet.
            Assert.True(File.Exists(file));
            Assert.Equal(30 * 60_000, service.CurrentSettings.AutoUpdateInterval);
            Assert.True(service.CurrentSettings.DeleteModConfigurationFilesOnInstall);
            Assert.False(service.CurrentSettings.AutoUpdateMods);

            // The changes are made on a clone and saved; a second service instance then reads them
            // back from disk.
            var settings = service.CurrentSettings.Clone();
            settings.AutoUpdateMods = true;
            settings.AutoUpdateInterval = 5 * 60_000;
            settings.MinimizeToTrayInsteadClosing = true;
            service.SaveSettings(settings);

            var reloaded = new SettingsService().CurrentSettings;
            Assert.True(reloaded.AutoUpdateMods);
            Assert.Equal(5 * 60_000, reloaded.AutoUpdateInterval);
            Assert.True(reloaded.MinimizeToTrayInsteadClosing);
            Assert.Equal(SettingsService.Folder, service.SettingsDirectory);
        }

        [Fact]
        public void Settings_FromDamagedFile_AreDefaultsAndTheFileIsBackedUp()
        {
            Directory.CreateDirectory(SettingsService.Folder);
            // For truncated JSON the service has to keep the defaults, copy the file under a
            // .backup. suffix, and leave the damaged original unchanged.
            File.WriteAllText(file, "{ \"autoUpdateMods\": tru");

            var settings = new SettingsService().CurrentSettings;

            Assert.False(settings.AutoUpdateMods);
            Assert.Single(Directory.GetFiles(SettingsService.Folder, "settings_mk.json.backup.*"));
            Assert.Equal("{ \"autoUpdateMods\": tru", File.ReadAllText(file));
        }
    }
}
