/*
 * Extracts the zip archive From into folder To on a worker task. Progress is reported per entry,
 * with each entry counting for an equal share of Size. Entries that would land outside To are
 * refused. Any failure, including cancellation, is wrapped in CannotUnpackFile, logged and
 * rethrown, so the returned task faults rather than reporting cancellation.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Most.Configuration.Storage.Raw;

using TalritraLogger = Talritra.Logger;

namespace Most.Engine.Model
{
	public class Unpack : Transaction
	{
		public string From { get; set; }

		public string To { get; set; }

		public override Task Execute()
		{
			// Runs before the task starts, so a failure here throws from Execute itself instead of
			// faulting the task.
			Configuration.Storage.Raw.Storage.Cache.Folder.Create(To);
			return Task.Run(() =>
			{
				try
				{
					TalritraLogger.Log($"Unpack '{From}' to '{To}'");
					var processedBytes = 0L;
					var root = FolderRoot(To);
					using (var file = ZipFile.OpenRead(From))
					{
						// Integer division: a Size of 1000 over 3 entries gives 333 each, so the
						// last report is 999 rather than 1000.
						var eachFileSize = Size / file.Entries.Count;
						foreach (var entry in file.Entries)
						{
							CancellationToken.ThrowIfCancellationRequested();
							var path = Talritra.Factory.Path.Combine(To, entry.FullName);
							// Comparing the resolved path against the root with its trailing
							// separator rejects entries like "..\x" and also sibling folders such
							// as To plus "2".
							if (!System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase))
							{
								throw new InvalidDataException($"Entry '{entry.FullName}' is outside of '{To}'");
							}

							// Entries with an empty Name are directory entries, so only a folder
							// is created and the entry still counts toward progress.
							if (string.IsNullOrEmpty(entry.Name))
							{
								TalritraLogger.Log($"Create '{path}'");
								Talritra.Storage.Folder.Create(path);
								processedBytes += eachFileSize;
								OnProgressChanged(processedBytes, 0, Size);
								continue;
							}

							TalritraLogger.Log($"Unpack '{path}'");
							Talritra.Storage.File.CreateDirectory(path);
							if (File.Exists(path))
							{
								// An existing file is deleted before extraction, in addition to
								// the overwrite flag passed below.
								File.Delete(path);
							}

							entry.ExtractToFile(path, true);

							processedBytes += eachFileSize;
							OnProgressChanged(processedBytes, 0, Size);
						}
					}
				}
				catch (Exception e)
				{
					e = new CannotUnpackFile(From, To, e);
					Talritra.Logger.Log(e);
					throw e;
				}
			});
		}

		private static string FolderRoot(string folder)
		{
			// An empty folder resolves to the current directory; the separator is appended so
			// prefix checks match whole folder names only.
			var root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
			{
				root += System.IO.Path.DirectorySeparatorChar;
			}

			return root;
		}
	}
}
