/*
 * Builds error registrations in which the event carries the given action and hash, and the app
 * version and instance id come from the current application. The Most.Generate overloads that take
 * a client pack an action, that client and optionally mod names and a corrupted mod into the
 * tuples that SendError.Parse accepts as a command parameter. The Game variant gathers meta from
 * the executable path, game center, clients, Most data, mods and corrupted mod, then builds the
 * registration under the Most app id.
 */
using System;
using Talritra.Application;

namespace Talritra.CAT.Factory
{
	public static class Error
	{
		/// <summary>
		/// Looked up in the service locator on every access, not cached.
		/// </summary>
		private static CurrentApplication _currentApp => ServiceLocator.GetService<CurrentApplication>();

		public static Model.Registration Generate(string name, string action, int hashCode, Model.Meta meta)
		{
			// The instance id is the application Id rendered as upper-case text.
			return Factory.Registration.Generate(name, _currentApp.Executable.Version, _currentApp.Id.ToString().ToUpper(),
				Event.Error.Generate(action, hashCode), meta);
		}

		public static class Most
		{
			public static Tuple<string, Talritra.Model.Client, System.Collections.Generic.IEnumerable<string>, string> Generate(
				string action, Talritra.Model.Client client, System.Collections.Generic.IEnumerable<string> modificationNames,
				string corruptedModification)
			{
				return new Tuple<string, Talritra.Model.Client, System.Collections.Generic.IEnumerable<string>, string>(
					action, client, modificationNames, corruptedModification);
			}

			public static Tuple<string, Talritra.Model.Client> Generate(string action, Talritra.Model.Client client)
			{
				return new Tuple<string, Talritra.Model.Client>(action, client);
			}

			public static Model.Registration Generate(string action, int hashCode, Model.Meta meta)
			{
				// The app id is always Factory.Most.Name.
				return Error.Generate(Factory.Most.Name, action, hashCode, meta);
			}

			public static class Game
			{
				public static Model.Registration Generate(string action, int hashCode,
					System.Collections.Generic.IEnumerable<Talritra.Model.Client> clients,
					System.Collections.Generic.IEnumerable<string> mods, string corruptedMod)
				{
					var meta = Factory.Meta.Generate<Model.Meta>(_currentApp.Executable.Path, action,
						Factory.GameCenter.Generate(),
						Factory.Clients.Game.Generate(clients), Factory.Most.Generate(), mods, corruptedMod);

					return Most.Generate(action, hashCode, meta);
				}
			}
		}
	}
}
