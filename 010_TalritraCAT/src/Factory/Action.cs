/*
 * Builds the registration sent after modifications were installed. The meta gathers the current
 * executable path, the action name, the game center, the one given client, Most and the mod names.
 * The registration is tagged with Most's name, the executable version and the upper-case
 * application id.
 */
using System.Collections.Generic;
using Talritra.Application;

namespace Talritra.CAT.Factory
{
	public static class Action
	{
		public const string Name = "Action";

		private static CurrentApplication _currentApp => ServiceLocator.GetService<CurrentApplication>();

		public static class ModsWasInstalled
		{
			/// <summary>
			/// The meta carries the client and the names of the installed modifications.
			/// </summary>
			public static Model.Registration Generate(Talritra.Model.Client client, IEnumerable<string> mods)
			{
				var action = nameof(ModsWasInstalled);
				var meta = Factory.Meta.Generate<Model.Meta>(_currentApp.Executable.Path, action,
					Factory.GameCenter.Generate(), Factory.Clients.Game.Generate(new[] {client}), Factory.Most.Generate(), mods);

				return Factory.Registration.Generate(Factory.Most.Name, _currentApp.Executable.Version,
					_currentApp.Id.ToString().ToUpper(), new Model.Event(Name, action), meta);
			}
		}
	}
}
