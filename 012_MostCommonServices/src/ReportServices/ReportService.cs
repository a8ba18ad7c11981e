using Ionic.Zlib;
using Most.Common.Services.ReportServices.Security;
using Most.Common.Services.ZipArchiverService;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Talritra;

namespace Most.Common.Services.ReportServices
{
	/// <summary>
	/// Builds the diagnostic report: the collected logs and the installed modifications list in one
	/// zip archive, protected when a password provider is registered.
	/// </summary>
	public class ReportService : IReportService
	{
		private readonly ILogCollectorService _logCollectorService;
		private readonly IZipArchiverService _zipArchiverService;
		private readonly IModificationsDataProvider _modificationsDataProvider;
		private readonly IReportSecurityProvider _securityProvider;

		public ReportService(ILogCollectorService logCollectorService, IZipArchiverService zipArchiverService, IModificationsDataProvider modificationsDataProvider = null, IReportSecurityProvider securityProvider = null)
		{
			_logCollectorService = logCollectorService;
			_zipArchiverService = zipArchiverService;
			_modificationsDataProvider = modificationsDataProvider;
			_securityProvider = securityProvider;
		}

		/// <summary>
		/// Same folder the information page opens. Prefers a MostReports folder under the first game
		/// path. If no path is available or the lookup throws, it falls back to Most\MostReports under
		/// local application data.
		/// </summary>
		public static string DefaultReportsDirectory
		{
			get
			{
				try
				{
					var paths = Talritra.Storage.ProgramData.TalritraGroup.GameCenter.apps.game.GetPaths;
					if (paths != null && paths.Length > 0)
					{
						return System.IO.Path.Combine(paths[0], "MostReports");
					}
				}
				catch (Exception ex)
				{
					Talritra.Logger.Log($"Ошибка получения пути из Talritra: {ex.Message}");
				}

				return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Most", "MostReports");
			}
		}

		public async Task<bool> CreateFullReportAsync(string outputDirectory = null, CompressionLevel compressionLevel = CompressionLevel.BestCompression, IProgress<ReportProgressInfo> progress = null, CancellationToken cancellationToken = default)
		{
			try
			{
				progress?.Report(new ReportProgressInfo(0, "Сбор информации о системе..."));
				_modificationsDataProvider?.ResetCache();

				// Collecting takes the first 80 percent, packing the rest.
				var collectProgress = progress == null ? null : new SyncProgress(info => progress.Report(new ReportProgressInfo(info.Percentage * 0.8, info.Status)));
				var files = await _logCollectorService.CollectLogFilesAsync(collectProgress, cancellationToken);

				var inMemoryContent = new Dictionary<string, string>();
				var installedMods = await _logCollectorService.GenerateInstalledModsContentAsync();
				if (!string.IsNullOrEmpty(installedMods))
				{
					inMemoryContent["installedMods.txt"] = installedMods;
				}

				cancellationToken.ThrowIfCancellationRequested();
				progress?.Report(new ReportProgressInfo(80, "Создание архива..."));

				var directory = string.IsNullOrEmpty(outputDirectory) ? DefaultReportsDirectory : outputDirectory;
				var outputPath = Path.Combine(directory, $"MostReport_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.zip");
				var password = _securityProvider?.GetArchivePassword();

				var created = await _zipArchiverService.CreateZipArchiveAsync(files, inMemoryContent, outputPath, password, compressionLevel, cancellationToken);
				if (created)
				{
					Logger.Log("Отчет создан: " + outputPath);
					progress?.Report(new ReportProgressInfo(100, "Отчет создан"));
				}
				else
				{
					Logger.Log("Не удалось создать архив отчета: " + outputPath);
				}
				return created;
			}
			finally
			{
				_logCollectorService.CleanupTempFiles();
			}
		}

		/// <summary>
		/// Passes progress straight on, so the scaled values keep their order.
		/// </summary>
		private class SyncProgress : IProgress<ReportProgressInfo>
		{
			private readonly Action<ReportProgressInfo> _handler;

			public SyncProgress(Action<ReportProgressInfo> handler)
			{
				_handler = handler;
			}

			public void Report(ReportProgressInfo value)
			{
				_handler(value);
			}
		}
	}
}
