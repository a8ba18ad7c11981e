using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using TalritraFile = Talritra.Storage.File;
using TalritraLogger = Talritra.Logger;
using TalritraPath = Talritra.Factory.Path;
using HashCodeRules = Most.Game.Model.HashCodeRules;

namespace Most.Engine.Storage
{
	/// <summary>
	/// Empties the client's res_mods and mods folders, keeping the files the configuration marks
	/// ExcludeButShowAsUnidentified and, unless asked otherwise, the mods configuration folder.
	/// </summary>
	public static class Modifications
	{
		/// <summary>
		/// Before an install: the client's DeleteModConfigurationFilesOnInstall setting decides
		/// whether the mods configuration files go too. Returns the entries that could not be
		/// removed.
		/// </summary>
		public static IEnumerable<string> CleanUpFolder(Engine.Model.Client client, CancellationToken cancellationToken)
		{
			var deleteModConfigurationFiles = client?.Settings?.DeleteModConfigurationFilesOnInstall ?? true;
			return CleanUpFolder(client, deleteModConfigurationFiles, cancellationToken);
		}

		public static IEnumerable<string> CleanUpFolder(Engine.Model.Client client, bool deleteModConfigurationFiles)
		{
			return CleanUpFolder(client, deleteModConfigurationFiles, CancellationToken.None);
		}

		private static List<string> CleanUpFolder(Engine.Model.Client client, bool deleteModConfigurationFiles, CancellationToken cancellationToken)
		{
			var uncleared = new List<string>();
			var extensions = client?.Extensions;
			if (extensions is null)
			{
				return uncleared;
			}

			var hashCodeRules = client.Configuration?.HashCodeRules;
			var keptFolder = deleteModConfigurationFiles ? null : extensions.PathModsConfigs;
			uncleared.AddRange(CleanUp(extensions.PathResMods, hashCodeRules, keptFolder, cancellationToken));
			uncleared.AddRange(CleanUp(extensions.PathMods, hashCodeRules, keptFolder, cancellationToken));
			return uncleared;
		}

		private static List<string> CleanUp(string folder, HashCodeRules hashCodeRules, string keptFolder, CancellationToken cancellationToken)
		{
			var uncleared = new List<string>();
			if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
			{
				return uncleared;
			}

			TalritraLogger.Log($"CleanUp '{folder}'");
			foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
			{
				cancellationToken.ThrowIfCancellationRequested();
				var path = TalritraPath.Normalize(file);
				if (IsKept(path, TalritraPath.Normalize(folder), hashCodeRules, keptFolder))
				{
					continue;
				}

				try
				{
					TalritraFile.Remove(path);
				}
				catch (Exception exception)
				{
					TalritraLogger.Log(new Talritra.CannotRemovePath(path, exception));
					uncleared.Add(path);
				}
			}

			// Deepest folders first, so a folder emptied of its subfolders goes too; folders that
			// still hold kept files stay.
			foreach (var directory in Directory.GetDirectories(folder, "*", SearchOption.AllDirectories).OrderByDescending(directory => directory.Length))
			{
				try
				{
					if (!Directory.EnumerateFileSystemEntries(directory).Any())
					{
						Directory.Delete(directory);
					}
				}
				catch (Exception exception)
				{
					TalritraLogger.Log(new Talritra.CannotRemovePath(directory, exception));
					uncleared.Add(TalritraPath.Normalize(directory));
				}
			}

			return uncleared;
		}

		/// <summary>
		/// A rule is looked up by the file's name relative to the folder and by its first folder,
		/// as the hash code rules name whole folders by keys without an extension.
		/// </summary>
		private static bool IsKept(string path, string folder, HashCodeRules hashCodeRules, string keptFolder)
		{
			if (!string.IsNullOrEmpty(keptFolder) && path.StartsWith(keptFolder + "/", StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}

			if (hashCodeRules is null)
			{
				return false;
			}

			var name = TalritraPath.Normalize(path.Substring(folder.Length));
			var firstFolder = name.Split(TalritraPath.Slashes, StringSplitOptions.None).First();
			return IsShownAsUnidentified(hashCodeRules, name) || (firstFolder != name && IsShownAsUnidentified(hashCodeRules, firstFolder));
		}

		private static bool IsShownAsUnidentified(HashCodeRules hashCodeRules, string name)
		{
			return hashCodeRules.TryGetValue(name, out var action) && action == HashCodeRules.Action.ExcludeButShowAsUnidentified;
		}
	}
}
