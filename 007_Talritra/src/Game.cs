/*
 * Builds and caches the list of installed game clients by joining those found through the game
 * center, through Steam and in a local list of custom paths, and resolves a folder path to a
 * client. Clients is detected lazily on first read, inside a buffered log scope. Reset drops the
 * cache so the next read detects again. Add looks the normalized path up in that list, then tries
 * to load the path as a custom client and then as a Steam client, and keeps whichever loads in the
 * custom list.
 */
using Talritra.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talritra
{
	public static class Game
	{
		#region Reset

		public static void Reset()
		{
			clients = null;
		}

		#endregion

		#region Client

		private static Clients clients;

		public static Clients Clients
		{
			get
			{
				// If detection throws, the exception is logged, the field stays null, the getter
				// returns null and the next read tries detection again.
				if (clients == null)
				{
					using (new AppLogger.Buffered())
					{
						Logger.Log("[Clients.Detect] Start");

						try
						{
							System.Collections.Generic.List<Model.Client> clientList = new System.Collections.Generic.List<Model.Client>();
							clientList.AddRange(TalritraGameCenter.Korabli.Clients);
							clientList.AddRange(Steam.Korabli.Clients);
							clientList.AddRange(Custom.Clients);
							clients = new Model.Clients(clientList);
						}
						catch (System.Exception exception)
						{
							Logger.Log(exception);
						}

						Logger.Log("[Clients.Detect] Stop");
					}
				}
				return clients;
			}
		}

		public static IEnumerable<String> Paths => GetPaths();

		private static IEnumerable<String> GetPaths()
		{
			List<String> result = new List<String>();
			result.AddRange(TalritraGameCenter.Korabli.Paths);
			result.AddRange(Steam.Korabli.Paths);
			result.AddRange(Custom.Paths);
			return result;
		}

		#endregion

		#region Custom

		/// <summary>
		/// Its lists are not cleared by Reset, so clients added by path appear again when the cache
		/// is rebuilt.
		/// </summary>
		private static class Custom
		{
			#region Clients

			public static Client[] Clients => clients.ToArray();

			#region Properties

			private static List<Client> clients = new List<Client>();
			private static List<String> paths = new List<String>();

			#endregion
			#endregion

			#region Paths

			public static IEnumerable<String> Paths => paths;

			#endregion

			#region Add

			public static Client Add(String path)
			{
				Client client = null;
				try
				{
					client = Storage.Game.Custom.Load(PlatformType.Custom, path);
					Add(client);
				}
				catch (System.Exception exception)
				{
					Logger.Log(exception);
					client = null;
				}
				return client;
			}

			public static void Add(Client client)
			{
				// Duplicates are matched on the exact Path string, so the first client loaded for
				// a path is the one kept.
				if (client != null && !paths.Contains(client.Path))
				{
					paths.Add(client.Path);
					clients.Add(client);
				}
			}

			#endregion

		}

		#region Add

		public static Client Add(String path)
		{
			Client client = Clients[Factory.Path.Normalize(path)];
			if (client == null)
			{
				client = Custom.Add(path);
				if (client == null)
				{
					client = Storage.Steam.Korabli.Load(path);
					Custom.Add(client);
				}
			}
			return client;
		}

		#endregion

		#endregion

		#region Launcher

		public static class Launcher
		{
			#region Name

			public const String Name = "Launcher";
			public const String Title = "[Clients.Detect]";

			#endregion
		}

		#endregion

	}
}
