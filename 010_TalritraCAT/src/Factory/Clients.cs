/*
 * Maps each application client to a game client model lazily through Select; a null input gives
 * null, not an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Talritra.CAT.Model;
using ClientModel = Talritra.Model.Client;
using Model = Talritra.CAT.Model;

namespace Talritra.CAT.Factory
{
	public static class Clients
	{
		public static class Game
		{
			public static IEnumerable<Model.Client> Generate(IEnumerable<ClientModel> clients)
			{
				return clients?.Select(client => Factory.Client.Game.Generate(client));
			}
		}
	}
}
