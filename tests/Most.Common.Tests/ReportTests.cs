/*
 * Builds a full report with real collectors and a stub mods provider, then opens the archive
 * twice. System.IO.Compression lists the entry names, and Ionic.Zip shows that the entries need
 * the password from SettingsService. SettingsService.Folder is static, so the test points it at a
 * temp folder and restores the old value in finally before deleting the folder.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Most.Common.Services.ReportServices;
using Most.Common.Services.ReportServices.Security;
using Most.Engine.Services;
using Xunit;

namespace Most.Common.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Returns a fixed two-line mod list and no client path, so the report can be built without
        /// an installed client.
        /// </summary>
        private class ModsProvider : IModificationsDataProvider
        {
            public Task<string> GenerateInstalledModsLogAsync(CancellationToken cancellationToken = default) => Task.FromResult("mod-a\nmod-b");
            public Task<string> GetPathToClientAsync(CancellationToken cancellationToken = default) => Task.FromResult<string>(null);
            public void ResetCache() { }
        }

        [Fact]
        public async Task FullReport_IsOneZipWithAFilePerCollectorAndTheModsList_ProtectedWithTheSettingsPassword()
        {
            var directory = Path.Combine(Path.GetTempPath(), "most-report-" + Path.GetRandomFileName());
            var settingsFolder = SettingsService.Folder;
            try
            {
                SettingsService.Folder = Path.Combine(directory, "settings");
                var settings = new SettingsService();
                // Passes null as the third ReportService argument. The test relies only on the
                // collectors, the zip archiver and a security provider built on these settings.
                var service = new ReportService(new LogCollectorService(new ModsProvider()), new Services.ZipArchiverService.ZipArchiverService(), null, new ReportSecurityProvider(settings));

                Assert.True(await service.CreateFullReportAsync(directory));

                // Assert.Single fails on zero or several archives, so the report must be exactly
                // one zip.
                var archive = Assert.Single(Directory.GetFiles(directory, "*.zip"));
                using var zip = ZipFile.OpenRead(archive);
                var names = zip.Entries.Select(e => e.FullName).ToList();
                Assert.Equal(new[]
                {
                    "InstalledPrograms.txt", "IpConfig.txt", "Presets/presets.log", "Sensors.txt",
                    "StartupLog.txt", "SystemFilesInfo.txt", "WindowsEvents.log", "installedMods.txt"
                }.OrderBy(n => n), names.OrderBy(n => n));
                // The entries open only with the settings' password. A collector that can't read
                // this system still writes why into its file.
                using var secured = Ionic.Zip.ZipFile.Read(archive);
                var entry = secured["Presets/presets.log"];
                // Extracting without a password throws BadPasswordException, which shows the entry
                // is encrypted.
                Assert.Throws<Ionic.Zip.BadPasswordException>(() => entry.Extract(Stream.Null));
                var content = new MemoryStream();
                entry.ExtractWithPassword(content, settings.CurrentSettings.DefaultReportArchivePassword);
                // The presets entry must mention PresetsProvider, whether that collector read
                // presets or wrote why it could not.
                Assert.Contains("PresetsProvider", System.Text.Encoding.UTF8.GetString(content.ToArray()));
            }
            finally
            {
                SettingsService.Folder = settingsFolder;
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
        }
    }
}
