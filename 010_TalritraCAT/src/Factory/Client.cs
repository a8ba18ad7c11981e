/*
 * Maps an application client to the report's client model and tags it with a type; the nested Game
 * class always uses its Name constant as that type.
 */
using System;
using ClientModel = Talritra.Model.Client;
using Model = Talritra.CAT.Model;

namespace Talritra.CAT.Factory
{
	public static class Client
	{
		public static Model.Client Generate(string type, ClientModel client)
		{
			var model = new Model.Client
			{
				type = type
			};

			// A null client gives an empty platform and null for the other fields.
			model.platform = client?.Platform.ToString() ?? string.Empty;
			model.version = client?.Version;
			model.realm = client?.Realm;
			model.path = client?.Path;
			model.res_mods = client?.Extensions?.ResModsPathVersioned;
			// Stays null unless IsActive is true, so the serializer leaves it out.
			model.active = client?.IsActive == true ? "yes" : null;

			return model;
		}

		public static class Game
		{
			public const string Name = "Korabli";

			public static Model.Client Generate(ClientModel client)
			{
				return Factory.Client.Generate(Name, client);
			}
		}
	}
}
