/*
 * Gathers the files for a diagnostic report: it copies the application log, then runs seven
 * collectors in a fixed order, writing each collector's text into a per-run temporary folder and
 * taking its listed files as they are. The returned dictionary maps each path on disk to its entry
 * name in the archive, prefixed with the collector's subfolder. Each run's temporary folder is
 * recorded under a lock, and CleanupTempFiles deletes all recorded folders, so it has to be called
 * once the archive is built.
 */
using Most.Common.Services.Presets;
using Most.Common.Services.ReportServices.LogCollectors;
using Most.Common.Utilites;
using Most.Engine.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Talritra;

namespace Most.Common.Services.ReportServices
{
	/// <summary>
	/// Runs the report's collectors one after another. Text results are written to a temporary
	/// folder; the result maps each file on disk to its name inside the archive.
	/// </summary>
	public class LogCollectorService : ILogCollectorService
	{
		private readonly IModificationsDataProvider _modificationsDataProvider;
		/// <summary>
		/// Temporary folders of runs not yet cleaned up; read and changed only under _lock.
		/// </summary>
		private readonly List<string> _tempDirectories = new List<string>();
		private readonly object _lock = new object();

		public LogCollectorService(IModificationsDataProvider modificationsDataProvider)
		{
			_modificationsDataProvider = modificationsDataProvider;
		}

		private IEnumerable<ILogCollector> CreateCollectors()
		{
			// The presets and settings services are optional here; without them the presets
			// collector writes why it has nothing.
			var provider = ServiceLocator.Provider;
			return new ILogCollector[]
			{
				new InstalledProgramsLogCollector(),
				new IpConfigLogCollector(),
				new PresetsCollector(provider?.GetService(typeof(IPresetsProvider)) as IPresetsProvider, provider?.GetService(typeof(ISettingsService)) as ISettingsService),
				new SensorsLogCollector(),
				new StartupLogCollector(),
				new SystemFilesLogCollector(),
				new WindowsEventsLogCollector()
			};
		}

		public async Task<Dictionary<string, string>> CollectLogFilesAsync(IProgress<ReportProgressInfo> progress = null, CancellationToken cancellationToken = default)
		{
			var files = new Dictionary<string, string>();
			// The GUID in the name keeps repeated or overlapping runs in separate folders.
			var tempDirectory = Path.Combine(Path.GetTempPath(), "MostReport_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(tempDirectory);
			lock (_lock)
			{
				_tempDirectories.Add(tempDirectory);
			}

			// The application's own log goes first, copied so the logger can keep writing to it.
			var logPath = Talritra.Logging.Stream.Path;
			if (!string.IsNullOrEmpty(logPath) && File.Exists(logPath))
			{
				// Flushed first so that the copy holds the latest entries.
				Logger.Flush();
				var copy = Path.Combine(tempDirectory, Path.GetFileName(logPath));
				File.Copy(logPath, copy, true);
				files[copy] = Path.GetFileName(logPath);
			}

			var collectors = CreateCollectors().ToList();
			long totalSize = 0;
			for (int i = 0; i < collectors.Count; i++)
			{
				cancellationToken.ThrowIfCancellationRequested();
				var collector = collectors[i];
				// Progress is reported before each collector: with seven collectors the third
				// starts at 2 * 100 / 7, about 28.6 percent.
				progress?.Report(new ReportProgressInfo(i * 100.0 / collectors.Count, collector.Description));

				var result = await collector.CollectAsync(cancellationToken);
				if (result == null)
				{
					// A null result, as a cancelled collector gives, adds nothing; a cancelled
					// token then stops the loop at its next check.
					continue;
				}

				// Entry names use forward slashes: subfolder "Sys" and file "a.txt" give
				// "Sys/a.txt".
				var entryDirectory = string.IsNullOrEmpty(result.SubDirectory) ? string.Empty : result.SubDirectory + "/";
				for (int f = 0; f < result.FilePaths.Length; f++)
				{
					// Keys are disk paths, so a path listed twice keeps the entry name given last.
					files[result.FilePaths[f]] = entryDirectory + Path.GetFileName(result.FilePaths[f]);
					// A file without a matching size adds nothing; the total is used only in the
					// log line below.
					totalSize += f < result.FileSizes.Length ? result.FileSizes[f] : 0;
				}

				if (result.HasContent)
				{
					var directory = Path.Combine(tempDirectory, result.SubDirectory ?? string.Empty);
					Directory.CreateDirectory(directory);
					var path = Path.Combine(directory, result.FileName);
					File.WriteAllText(path, result.Content, Encoding.UTF8);
					files[path] = entryDirectory + result.FileName;
					// The size is read back from disk because the UTF-8 bytes written differ from
					// the string length.
					totalSize += new FileInfo(path).Length;
				}
			}

			// Checked again after the last collector so that a cancel during it is not reported as
			// finished.
			cancellationToken.ThrowIfCancellationRequested();
			progress?.Report(new ReportProgressInfo(100, "Логи собраны"));
			Logger.Log($"Собрано файлов для отчета: {files.Count}, {FileSizeFormatter.FormatBytesRussian(totalSize)}");
			return files;
		}

		public async Task<string> GenerateInstalledModsContentAsync()
		{
			// Without a provider the text is empty, and ReportService then adds no
			// installedMods.txt.
			if (_modificationsDataProvider == null)
			{
				return string.Empty;
			}
			return await _modificationsDataProvider.GenerateInstalledModsLogAsync();
		}

		public void CleanupTempFiles()
		{
			string[] directories;
			lock (_lock)
			{
				// The list is copied and cleared under the lock and deleted outside it; a folder
				// that can't be deleted is logged and is no longer tracked.
				directories = _tempDirectories.ToArray();
				_tempDirectories.Clear();
			}

			foreach (var directory in directories)
			{
				try
				{
					if (Directory.Exists(directory))
					{
						Directory.Delete(directory, true);
					}
				}
				catch (Exception ex)
				{
					Logger.Log($"Не удалось удалить временную папку отчета {directory}", ex);
				}
			}
		}
	}
}
