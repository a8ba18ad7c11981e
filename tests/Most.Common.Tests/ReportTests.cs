using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Most.Common.Services.ReportServices;
using Xunit;

namespace Most.Common.Tests
{
    public class ReportTests
    {
        private class ModsProvider : IModificationsDataProvider
        {
            public Task<string> GenerateInstalledModsLogAsync(CancellationToken cancellationToken = default) => Task.FromResult("mod-a\nmod-b");
            public Task<string> GetPathToClientAsync(CancellationToken cancellationToken = default) => Task.FromResult<string>(null);
            public void ResetCache() { }
        }

        [Fact]
        public async Task FullReport_IsOneZipWithAFilePerCollectorAndTheModsList()
        {
            var directory = Path.Combine(Path.GetTempPath(), "most-report-" + Path.GetRandomFileName());
            try
            {
                var service = new ReportService(new LogCollectorService(new ModsProvider()), new Services.ZipArchiverService.ZipArchiverService());

                Assert.True(await service.CreateFullReportAsync(directory));

                var archive = Assert.Single(Directory.GetFiles(directory, "*.zip"));
                using var zip = ZipFile.OpenRead(archive);
                var names = zip.Entries.Select(e => e.FullName).ToList();
                Assert.Equal(new[]
                {
                    "InstalledPrograms.txt", "IpConfig.txt", "Presets/presets.log", "Sensors.txt",
                    "StartupLog.txt", "SystemFilesInfo.txt", "WindowsEvents.log", "installedMods.txt"
                }.OrderBy(n => n), names.OrderBy(n => n));
                // A collector that can't read this system still writes why into its file.
                using var reader = new StreamReader(zip.GetEntry("Presets/presets.log").Open());
                Assert.Contains("PresetsProvider", reader.ReadToEnd());
            }
            finally
            {
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
        }
    }
}
