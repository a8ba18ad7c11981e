using System;
using System.Collections.Generic;

namespace Talritra
{
	/// <summary>
	/// Steam and the game's installs in its libraries.
	/// </summary>
	public static class Steam
	{
		#region Name

		public const String Name = "Steam";

		#endregion

		#region Path

		private static String path;

		/// <summary>
		/// The Steam folder from the registry (SteamPath); can be set where there is no registry.
		/// </summary>
		public static String Path
		{
			get => path ?? Factory.Path.Normalize(Registry.CurrentUser.Software.Valve.Steam.Path);
			set => path = value;
		}

		public static class Executable
		{
			public const String FileName = "steam.exe";

			public static String FullPath => Factory.Path.Combine(Steam.Path, FileName);
		}

		#endregion

		#region Korabli

		public static class Korabli
		{
			/// <summary>
			/// The game's folders in every Steam library, then the folder the Steam uninstall
			/// entry names; each once.
			/// </summary>
			public static String[] Paths
			{
				get
				{
					List<String> result = new List<String>();
					if (!String.IsNullOrEmpty(Steam.Path))
					{
						foreach (String library in Storage.Steam.Library.Load(Steam.Path))
						{
							String path = Storage.Steam.Korabli.FindPath(library);
							if (path != null && !result.Contains(path)) result.Add(path);
						}
					}

					String installLocation = Factory.Path.Normalize(Registry.LocalMachine.Software.Microsoft.Windows.CurrentVersion.Uninstall.Steam.Korabli.InstallLocation.Value);
					if (!String.IsNullOrEmpty(installLocation) && !result.Contains(installLocation)) result.Add(installLocation);

					return result.ToArray();
				}
			}

			public static Model.Client[] Clients
			{
				get
				{
					List<Model.Client> result = new List<Model.Client>();
					// One broken install is logged and skipped so the others are still listed.
					foreach (String path in Paths)
					{
						try
						{
							Model.Client client = Storage.Steam.Korabli.Load(path);
							if (client != null) result.Add(client);
						}
						catch (System.Exception exception)
						{
							Logger.Log(exception);
						}
					}
					return result.ToArray();
				}
			}
		}

		#endregion
	}
}
