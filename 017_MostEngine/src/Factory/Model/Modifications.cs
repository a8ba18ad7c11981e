/*
 * Builds and refreshes a client's modification lists from its configuration and transaction table.
 * Build fills a destination list with one entry per source name. It takes each entry's enabled
 * state and package and patch paths from the configuration for the client's realm, and its sizes,
 * indexes and destinations from the transactions. Selected.Build refreshes the read-only flag,
 * then picks Actual when it has entries and Expected otherwise. Selected.Apply commits a choice by
 * regenerating the list from the on-disk file lists and copying the result into all three lists.
 * Actual.Uninstall clears both mod folders and re-applies an emptied selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Talritra.Application;
using Talritra.Model;
using Most.Configuration.Storage.Raw;

using TalritraLogger = Talritra.Logger;
using CannotRemovePath = Talritra.CannotRemovePath;

namespace Most.Engine.Factory.Model
{
	public static class Modifications
	{
		public static void Build(
			Engine.Model.Client client,
			Modification.Model.Modifications source,
			Modification.Model.Modifications destination)
		{
			// Nothing is touched when any argument is missing; the destination keeps its old
			// contents.
			if (client is null || source is null || destination is null)
			{
				return;
			}

			var realm = client.Realm;
			var configuration = client.Configuration;
			var clientTransactions = client.Transactions;

			using (new ContainerChangedLocker(destination))
			{
				destination.Clear();

				foreach (var sourceModification in source)
				{
					try
					{
						var name = sourceModification.Name;
						// A name missing from the configuration, or present but not enabled, gives
						// false.
						var enabled = configuration.Find(name)?.Enabled == true;
						var modification = new Modification.Model.Modification
						{
							Name = name,
							Enabled = enabled,
							Package = Files.Generate(configuration.Path(realm, name), clientTransactions),
							Patch = File.Generate(configuration.Patch(realm, name), clientTransactions)
						};

						destination.Add(modification);
					}
					catch (Exception e)
					{
						TalritraLogger.Log(new InvalidModification(sourceModification?.Name, e));
					}
				}

				destination.NotifyContainerChanged();
				// Both notifications come after the loop, so listeners see the rebuilt list once
				// rather than once per entry.
				client.NotifyModificationsUpdated();
			}
		}

		public static class File
		{
			public static Modification.Model.Modification.File Generate(string path, Engine.Model.Client.ClientTransactions transactions)
			{
				// Size, transaction index and destination are each looked up by the same path in
				// the client's transaction table.
				return new Modification.Model.Modification.File
				{
					Path = path,
					Size = transactions.SizeOf(path),
					Transaction = transactions.IndexOf(path),
					Destination = transactions.DestinationOf(path)
				};
			}
		}

		public static class Files
		{
			public static Modification.Model.Modification.Files Generate(List<string> paths, Engine.Model.Client.ClientTransactions transactions)
			{
				var files = new Modification.Model.Modification.Files();
				// A null path list gives an empty file set, so a modification without package
				// paths still gets a non-null Package.
				if (paths is null)
				{
					return files;
				}

				foreach (var path in paths)
				{
					files.Add(File.Generate(path, transactions));
				}

				return files;
			}
		}

		public static class Selected
		{
			public static void Build(Engine.Model.Client client)
			{
				if (client is null)
				{
					return;
				}

				var configuration = client.Configuration;
				var modifications = client.Modifications;
				// The read-only flag is refreshed before the null checks, so it is updated even
				// when the rebuild below is skipped.
				ReadOnly.Build(client);
				var clientTransactions = client.Transactions;
				if (configuration is null || modifications is null || clientTransactions is null)
				{
					return;
				}

				// For example, a client with nothing installed yet has an empty Actual, so its
				// saved Expected names become the source.
				var source = modifications.Actual.Count > 0 ? modifications.Actual : modifications.Expected;
				var destination = modifications.Selected;

				Modifications.Build(client, source, destination);
			}

			public static void Apply(Engine.Model.Client client, bool previousModifications = false)
			{
				if (client is null || client.Modifications is null)
				{
					return;
				}

				var modifications = client.Modifications;
				using (new ContainerChangedLocker(modifications))
				{
					Modification.Model.Modifications selected;
					if (!previousModifications)
					{
						selected = modifications.Selected;
					}
					else
					{
						// Reapplying the previous set refreshes the saved Expected list's package
						// and patch data from the current configuration before regenerating.
						selected = modifications.Expected;
						Actual.UpdateModificationFiles(selected, client);
					}

					var actual = Actual.Generate(selected, client.Extensions.PathResMods, client.Extensions.PathMods);
					// Each list gets its own clone of the regenerated result, so later edits to
					// Selected do not change Expected or Actual.
					modifications.Expected = (Modification.Model.Modifications)actual.Clone();
					modifications.Actual = (Modification.Model.Modifications)actual.Clone();
					modifications.Selected = (Modification.Model.Modifications)actual.Clone();

					client.NotifyModificationsUpdated();
				}
			}

			public static class ReadOnly
			{
				public static bool IsReadOnly(Engine.Model.Client client)
				{
					if (client.IsReadOnly)
					{
						return true;
					}

					// The client is read-only when flagged so, when its version differs from the
					// configuration's, or when the realm's release time is still after the current
					// UTC time. With no configuration the release becomes DateTime.MaxValue, which
					// is always later than now, so the result is true.
					var release = client.Configuration?.Releases.Release(client.Realm) ?? DateTime.MaxValue;
					return client.Version != client.Configuration?.Version || release > DateTime.UtcNow;
				}

				public static void Build(Engine.Model.Client client)
				{
					if (!(client is null) && !(client.Modifications is null))
					{
						client.Modifications.IsReadOnly = IsReadOnly(client);
					}
				}
			}
		}

		public static class Actual
		{
			/// <summary>
			/// With updateEnabled the enabled flag is taken from the configuration too, as Build does:
			/// names the configuration no longer holds come out disabled.
			/// </summary>
			public static void UpdateModificationFiles(Modification.Model.Modifications modifications, Engine.Model.Client client, bool updateEnabled = false)
			{
				var realm = client.Realm;
				var configuration = client.Configuration;
				var clientTransactions = client.Transactions;
				foreach (var modification in modifications)
				{
					if (updateEnabled)
					{
						modification.Enabled = configuration.Find(modification.Name)?.Enabled == true;
					}
					modification.Package = Files.Generate(configuration.Path(realm, modification.Name), clientTransactions);
					modification.Patch = File.Generate(configuration.Patch(realm, modification.Name), clientTransactions);
				}
			}

			public static Modification.Model.Modifications Generate(Modification.Model.Modifications source, string resModsPath, string modsPath)
			{
				Modification.Model.Modifications modifications = null;
				if (source != null)
				{
					modifications = (Modification.Model.Modifications)source.Clone();
					// Each folder's Expected file list starts as a clone of its Actual list. The
					// whole result is also serialized at resModsPath before being returned.
					var files = Game.Factory.Model.Files.Generate(Game.Storage.Model.Raw.Files.Deserialize(resModsPath));
					modifications.Files.ResModsActual = files;
					modifications.Files.ResModsExpected = (Game.Model.Files)files.Clone();

					files = Game.Factory.Model.Files.Generate(Game.Storage.Model.Raw.Files.Deserialize(modsPath));
					modifications.Files.ModsActual = files;
					modifications.Files.ModsExpected = (Game.Model.Files)files.Clone();

					Modification.Storage.Modifications.Serialize(resModsPath, modifications);
				}

				return modifications;
			}

			public static void Uninstall(Engine.Model.Client client)
			{
				// Both folders are cleared before the selection is reset, so Apply then
				// regenerates the lists from the now-empty folders.
				UninstallFromFolder(client?.Extensions.PathResMods);
				UninstallFromFolder(client?.Extensions.PathMods);
				client.Modifications.Selected.Reset();
				Selected.Apply(client);
			}

			private static void UninstallFromFolder(string folder)
			{
				if (string.IsNullOrEmpty(folder))
				{
					return;
				}

				// Entries the clear could not remove are logged one by one. An exception is logged
				// for the whole folder and is not rethrown.
				try
				{
					TalritraLogger.Log($"Uninstall '{folder}'");
					var unclearedEntries = Talritra.Storage.Folder.Clear(folder);

					foreach (var entry in unclearedEntries)
					{
						TalritraLogger.Log(Talritra.TalritraException.Format("Most.Engine.Error.CannotRemovePath.Format", entry));
					}
				}
				catch (Exception exception)
				{
					TalritraLogger.Log(new CannotRemovePath(folder, exception));
				}
			}
		}
	}
}
