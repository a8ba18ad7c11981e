/*
 * Repairs a client's game files on disk. First a file whose path is derived from the runner's path
 * is deleted if present. Then each executable's XML configuration is rewritten so that its first
 * attribute-free Path element holds the expected relative res_mods path. Both steps share one try
 * block, so an exception stops the repair and is only logged.
 */
using System;
using System.Xml;

using Most.Configuration.Storage.Raw;

using TalritraFolder = Talritra.Storage.Folder;
using TalritraFile = Talritra.Storage.File;
using TalritraGamePaths = Talritra.Storage.Game.Paths;
using TalritraLogger = Talritra.Logger;
using TalritraModel = Talritra.Model;
using TalritraStorage = Talritra.Storage;

namespace Most.Engine.Factory.Model
{
	public static class Repairer
	{
		private const string Name = "Repairer";
		public static void Repair(Engine.Model.Client client)
		{
			try
			{
				// If the removal throws, the path repair below is skipped for this run.
				UnexpectedPaths.Remove(client);
				PathToResMods.Repair(client);
			}
			catch (Exception e)
			{
				TalritraLogger.Log(e);
			}
		}

		public static class UnexpectedPaths
		{
			private static readonly string Name = $"{Repairer.Name}.UnexpectedPaths";

			public static void Remove(Engine.Model.Client client)
			{
				// The file to remove is located by a full path derived from the runner
				// executable's path.
				var talritra = TalritraGamePaths.FullPath(client.Runner.Path);
				if (TalritraFile.Exists(talritra))
				{
					TalritraLogger.Log($"[{Name}]: Remove '{talritra}'");
					TalritraFile.Remove(talritra);
				}
			}
		}

		public static class PathToResMods
		{
			private static readonly string Name = $"{Repairer.Name}.PathToResMods";
			private static readonly string ExpectedPath = "..\\res_mods";

			public static void Repair(Engine.Model.Client client)
			{
				foreach (var executable in client.Executables)
				{
					// Executables whose derived configuration file does not exist are skipped.
					var path = TalritraGamePaths.FullPath(executable.Path);
					if (TalritraStorage.File.Exists(path))
					{
						var document = new XmlDocument();
						document.Load(path);

						// Only the children of the root element's first child are searched for
						// Path entries.
						var configPaths = document?.DocumentElement?.FirstChild;
						if (configPaths is null)
						{
							continue;
						}

						foreach (XmlNode configPath in configPaths.ChildNodes)
						{
							// Path elements that carry any attribute are passed over; only
							// attribute-free ones are considered.
							if (configPath is null || configPath.Name != "Path" || configPath.Attributes.Count > 0)
							{
								continue;
							}

							if (configPath.InnerText != ExpectedPath)
							{
								TalritraLogger.Log($"[{Name}]: Repair '{path}': Replace '{configPath.InnerText}' to '{ExpectedPath}'");
								configPath.InnerText = ExpectedPath;
								// The document is saved only when the value changed, so a file
								// that is already correct is not rewritten.
								document.Save(path);
							}

							// Only the first plain Path is checked; later entries are not examined.
							break;
						}
					}
				}
			}
		}
	}
}
