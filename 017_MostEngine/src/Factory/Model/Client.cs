/*
 * Converts between stored raw client records and live engine client objects, and adds them to a
 * client collection. Raw records go through Add. An empty record becomes a placeholder client. Any
 * other record has its path normalized, and an entry already holding that path is reused;
 * otherwise a new client is built from the game folder. Generate(model) goes the other way,
 * turning an engine client back into a raw record for saving. Both builders catch exceptions, log
 * them and return null, so callers must check results for null.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Talritra.Extensions;

using Most.Engine.Model;
using Most.Game.Model.Raw;
using Most.Configuration.Model.Transaction;

using PathFactory = Talritra.Factory.Path;
using TalritraLogger = Talritra.Logger;

namespace Most.Engine.Factory.Model
{
	public static class Client
	{
		public static class ClientTransactions
		{
			/// <summary>
			/// Each transaction's position in the list becomes its index, so the first entry gets
			/// index 0. A null list gives an empty set rather than null.
			/// </summary>
			public static Engine.Model.Client.ClientTransactions Generate(Most.Configuration.Model.Transactions transactions)
			{
				var clientTransactions = new Engine.Model.Client.ClientTransactions();
				if (transactions is null)
				{
					return clientTransactions;
				}

				for (var i = 0; i < transactions.Count; ++i)
				{
					var transaction = transactions[i];
					clientTransactions.Add(transaction.Path, i, transaction.Size, transaction.Destination);
				}

				return clientTransactions;
			}
		}

		/// <summary>
		/// Records flagged empty skip the path lookup entirely. Each one produces a fresh
		/// placeholder, so two empty records add two placeholders.
		/// </summary>
		public static Engine.Model.Client Add(Engine.Model.Clients clients, Game.Model.Raw.Client rawModel)
		{
			if (rawModel.IsEmpty)
			{
				return AddEmpty(clients);
			}

			return Add(clients, rawModel.Path, rawModel.IsActive, rawModel.Modifications, rawModel.Settings);
		}

		public static Engine.Model.Client Add(Engine.Model.Clients clients, string path, bool isActive = false, List<Game.Model.Raw.Modification> modifications = null, List<Setting> settings = null)
		{
			// Normalizing before Find makes two spellings of one folder match the same entry
			// instead of adding a duplicate.
			path = PathFactory.Normalize(path);

			var client = clients.Find(path);
			if (client is null)
			{
				client = Generate(path, isActive, modifications, settings);
				if (!(client is null))
				{
					// The add is marshalled onto the application's dispatcher thread, so this
					// overload can be called from other threads.
					Application.Current.Dispatcher.Invoke(() => clients.Add(client));
				}
			}

			return client;
		}

		public static Engine.Model.Client AddEmpty(Engine.Model.Clients clients)
		{
			var client = GenerateEmpty();
			if (!(client is null))
			{
				// Unlike the path overload, this adds on the calling thread without going through
				// the dispatcher.
				clients.Add(client);
			}

			return client;
		}

		private static Engine.Model.Client GenerateEmpty()
		{
			Engine.Model.Client client = null;
			try
			{
				// The placeholder is active and read-only, with blank modification sets, default
				// settings and a fixed realm value.
				client = Engine.Model.Client.GetEmptyClient();
				client.Modifications = new Engine.Model.Modifications
				{
					Expected = Modification.Factory.Model.Modifications.Generate(),
					Selected = Modification.Factory.Model.Modifications.Generate(),
					Actual = Modification.Factory.Model.Modifications.Generate()
				};
				client.IsActive = true;
				client.Settings = Settings.Generate((List<Setting>)null);
				// The modification set gets a back-reference to its owning client, set once the
				// client is fully built.
				client.Modifications.Client = client;
				client.Realm = "RU";
				client.IsReadOnly = true;
			}
			catch (Exception e)
			{
				TalritraLogger.Log("Не удалось создать пустой клиент", e);
			}

			return client;
		}

		private static Engine.Model.Client Generate(string path, bool isActive = false, List<Game.Model.Raw.Modification> modifications = null, List<Setting> settings = null)
		{
			Engine.Model.Client client = null;
			try
			{
				// A null result from Talritra.Game.Add leaves client null, which Add treats as no
				// game found at that folder.
				var rawClient = Talritra.Game.Add(path);
				if (rawClient != null)
				{
					client = new Engine.Model.Client(rawClient)
					{
						IsActive = isActive,
					};
					client.Modifications = new Engine.Model.Modifications
					{
						Expected = Modification.Factory.Model.Modifications.Generate(modifications),
						Selected = Modification.Factory.Model.Modifications.Generate(),
						Actual = Modification.Storage.Modifications.Deserialize(rawClient.Extensions.PathResMods, rawClient.Extensions.PathMods)
					};
					client.Settings = Settings.Generate(settings);
					client.Modifications.Client = client;
				}
			}
			catch (Exception exception)
			{
				// Any failure is logged as an invalid path and reported to the caller as null.
				TalritraLogger.Log(new Talritra.InvalidPath(path, exception));
				client = null;
			}

			return client;
		}

		/// <summary>
		/// Only the Expected modifications are written back; Selected and Actual are dropped, and
		/// Files is left null. A null model gives null.
		/// </summary>
		public static Game.Model.Raw.Client Generate(Engine.Model.Client model)
		{
			Game.Model.Raw.Client client = null;
			if (!(model is null))
			{
				client = new Game.Model.Raw.Client
				{
					Path = model.Path,
					IsActive = model.IsActive,
					IsEmpty = model.IsEmpty,
					Modifications = Modification.Factory.Model.Modifications.Generate(model.Modifications?.Expected),
					Files = null,
					Settings = Settings.Generate(model.Settings)
				};
			}

			return client;
		}

		public static void Repair(Engine.Model.Client model)
		{
			Repairer.Repair(model);
		}
	}
}
