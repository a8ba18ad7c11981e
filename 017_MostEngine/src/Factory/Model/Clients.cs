/*
 * Maps whole client lists between raw and engine form by passing each element to the single-client
 * factory. Loading goes through ClientFactory.Add, so records with the same path collapse into one
 * entry and failed clients are dropped. Saving skips any client that converts to null.
 */
using System.Collections.Generic;

using Most.Engine.Model;
using Most.Game.Model.Raw;
using ClientFactory = Most.Engine.Factory.Model.Client;

namespace Most.Engine.Factory.Model
{
	public static class Clients
	{
		public static Engine.Model.Clients Generate(List<Game.Model.Raw.Client> rawClients)
		{
			var clients = new Engine.Model.Clients();
			if (rawClients != null)
			{
				foreach (var rawModel in rawClients)
				{
					ClientFactory.Add(clients, rawModel);
				}
			}

			return clients;
		}

		public static List<Game.Model.Raw.Client> Generate(Engine.Model.Clients model)
		{
			// A null model yields null, not an empty list.
			List<Game.Model.Raw.Client> clients = null;

			if (model != null)
			{
				clients = new List<Game.Model.Raw.Client>();
				foreach (var engineClient in model)
				{
					var client = ClientFactory.Generate(engineClient);
					if (!(client is null))
					{
						clients.Add(client);
					}
				}
			}

			return clients;
		}

		public static void Repair(Engine.Model.Clients model)
		{
			foreach (var client in model)
			{
				ClientFactory.Repair(client);
			}
		}
	}
}
