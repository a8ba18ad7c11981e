/*
 * Builds log registrations the same way as the error factory, but with a Log event in place of an
 * Error event. The Game variant fills meta from the executable path, game center, clients and Most
 * data, and leaves mods and corrupted unset. The current application is looked up in the service
 * locator on each access.
 */
using System.Collections.Generic;
using Talritra.Application;

namespace Talritra.CAT.Factory
{
	public static class Log
	{
		private static CurrentApplication _currentApp => ServiceLocator.GetService<CurrentApplication>();

		public static Model.Registration Generate(string name, string action, int hashCode, Model.Meta meta)
		{
			return Factory.Registration.Generate(name, _currentApp.Executable.Version, _currentApp.Id.ToString().ToUpper(),
				Event.Log.Generate(action, hashCode), meta);
		}

		public static class Most
		{
			public static Model.Registration Generate(string action, int hashCode, Model.Meta meta)
			{
				return Log.Generate(Factory.Most.Name, action, hashCode, meta);
			}

			public static class Game
			{
				public static Model.Registration Generate(string action, int hashCode, IEnumerable<Talritra.Model.Client> clients)
				{
					var meta = Factory.Meta.Generate<Model.Meta>(_currentApp.Executable.Path, action,
						Factory.GameCenter.Generate(), Factory.Clients.Game.Generate(clients), Factory.Most.Generate());

					return Most.Generate(action, hashCode, meta);
				}
			}
		}
	}
}
