/*
 * Finds the game center through data stored under ProgramData, starts its executable, and wraps
 * its native API library to read the logged-in realm. API loads the library and creates the global
 * instance in its constructor, prepares it on demand, checks that login is enabled, reads login
 * info, and frees the instance on Close. Login runs that sequence once per process and then asks
 * CSIS for the version and build of that realm. Korabli loads a client for each game path the game
 * center records.
 */
using LGCApiCSharp;
using System;
using System.IO;
using LGCApi = LGCApiCSharp.LGCApi;

namespace Talritra
{
	public static class TalritraGameCenter
	{
		#region Name

		public const String Name = "GameCenter";
		public const String InstallClientUrl = "https://korabli.su/ru/content/game/";

		#endregion

		#region Id

		public static String Id => Storage.ProgramData.TalritraGroup.GameCenter.data.lgc_id.Value;

		#endregion

		#region Path

		public static String Path => Storage.ProgramData.TalritraGroup.GameCenter.Path;

		public static class Executable
		{
			public static String FileName = "lgc.exe";

			public static String Path => TalritraGameCenter.Path;

			public static String FullPath => Factory.Path.Combine(Path, FileName);

			/// <summary>
			/// Whether it is installed is judged by a stored id being non-empty, not by the
			/// executable existing.
			/// </summary>
			public static Boolean IsInstalled => !String.IsNullOrEmpty(Id);

			public static Boolean IsRunning => Process.IsRunning(FullPath);

			public static void Run()
			{
				if (IsInstalled)
				{
					if (!IsRunning)
					{
						// Reached only when the game center is installed and not already running,
						// so calls made while it runs do nothing.
						Process.Run(FullPath, "--background");
					}
				}
			}
		}

		#endregion

		public class API : Library
		{
			#region Properties

			protected const LGCApi.PrepareRequirements.RequirementType RequirementType = LGCApi.PrepareRequirements.RequirementType.UserLoggedIn;

			public const String Name = "API";
			public const String FileName = "lgc_api2.dll";

			public Boolean IsCreated { get; protected set; } = false;
			public Boolean IsPrepared { get; protected set; } = false;

			#endregion

			#region Methods

			public LGCApi.LoginInfo LoadLoginInfo()
			{
				LGCApi.LoginInfo loginInfo = new LGCApi.LoginInfo();
				// When Prepare fails or login is disabled, the default LoginInfo is returned
				// without calling the library; a failed GetLoginInfo result is only logged.
				if (Prepare())
				{
					if (IsLoginEnabled)
					{
						try
						{
							LGC_API_RESULT result = LGCApi.GetLoginInfo(ref loginInfo);
							if (IsSuccess(result))
							{
								Logger.Log($"[GameCenter][API] GetLoginInfo: realm='{loginInfo.realmId.data}' ({result})");
							}
							else
							{
								Logger.Log($"[GameCenter][API] GetLoginInfo ({result})");
							}
						}
						catch (System.Exception exception)
						{
							ErrorsOccurred = true;
							Logger.Log(exception);
						}
					}
				}
				return loginInfo;
			}

			#endregion

			#region IDisposable

			public API(String path)
			{
				String fullPath = Factory.Path.Combine(path, FileName);
				Load(fullPath);
			}

			#region Load

			/// <summary>
			/// The global instance is created only after the base class has loaded the DLL, and the
			/// method returns true only when both steps succeed.
			/// </summary>
			public override Boolean Load(String path)
			{
				if (base.Load(path))
				{
					try
					{
						LGC_API_RESULT result = LGCApi.CreateGlobalInstance();
						Logger.Log($"[GameCenter][API] CreateGlobalInstance ({result})");

						IsCreated = IsSuccess(result);
						// ErrorsOccurred is only ever turned on here, so an earlier error is never
						// cleared.
						ErrorsOccurred = ErrorsOccurred || !IsCreated;
					}
					catch (System.Exception exception)
					{
						ErrorsOccurred = true;
						Logger.Log(exception);
					}
				}
				return IsLoaded && IsCreated;
			}

			#endregion

			#region Close

			public override void Close()
			{
				if (IsCreated)
				{
					try
					{
						LGC_API_RESULT result = LGCApi.FreeGlobalInstance();
						Logger.Log($"[GameCenter][API] FreeGlobalInstance ({result})");
					}
					catch (System.Exception exception)
					{
						Logger.Log(exception);
					}
					finally
					{
						// Cleared in finally so that even after a failed free, Prepare and
						// IsLoginEnabled stop using the instance.
						IsCreated = IsPrepared = false;
					}
				}
				base.Close();
			}

			#endregion

			#endregion

			#region Prepare

			protected Boolean Prepare()
			{
				try
				{
					// The library is called only until Prepare succeeds once; after a failure, the
					// next call tries again.
					if (IsCreated && !IsPrepared)
					{
						LGCApi.PrepareRequirements requirements = new LGCApi.PrepareRequirements(RequirementType, false);
						LGC_API_RESULT result = LGCApi.Prepare(ref requirements);
						Logger.Log($"[{TalritraGameCenter.Name}][{Name}] Prepare({RequirementType.ToString()}, isMandatory={requirements.isMandatory}) ({result})");
						IsPrepared = IsSuccess(result);
					}
				}
				catch (System.Exception exception)
				{
					ErrorsOccurred = true;
					Logger.Log(exception);
				}
				return IsPrepared;
			}

			protected Boolean IsLoginEnabled
			{
				get
				{
					// Starting from IsPrepared makes the answer false, with no native call, when
					// the API is not prepared; otherwise the library call overwrites it.
					Boolean enabled = IsPrepared;
					try
					{
						if (enabled)
						{
							LGC_API_RESULT result = LGCApi.IsLoginEnabled(ref enabled);
							Logger.Log($"[{TalritraGameCenter.Name}][{Name}] IsLoginEnabled: {enabled} ({result})");
						}
					}
					catch (System.Exception exception)
					{
						ErrorsOccurred = true;
						Logger.Log(exception);
					}
					return enabled;
				}
			}

			protected Boolean IsSuccess(LGC_API_RESULT result)
			{
				return result == LGC_API_RESULT.LGC_S_OK;
			}

			#endregion

		}

		public static class Login
		{
			#region Properties

			private static Model.GameCenter.LoginInfo loginInfo;

			public static Boolean IsInitialized;
			public static Boolean ErrorsOccurred => loginInfo?.ErrorsOccurred ?? false;

			public static String Realm(String realm)
			{
				// Example with login realm "RU": null or empty gives "RU", "ww" gives "RU" and
				// "EU" stays "EU". With no login realm, "WW" is returned as passed.
				String loginRealm = loginInfo?.realm ?? String.Empty;
				if (String.IsNullOrEmpty(realm)) return loginRealm;
				if (realm.ToUpper() == "WW" && !String.IsNullOrEmpty(loginRealm)) return loginRealm;
				return realm;
			}

			public static System.Version Version => loginInfo?.version ?? Talritra.Version.Zero;

			public static Int32 Build => loginInfo?.build ?? 0;

			#endregion

			#region Methods

			public static void Initialize(String path)
			{
				if (!IsInitialized)
				{
					// The API object lives only long enough to read login info and is disposed
					// before CSIS is queried.
					using (TalritraGameCenter.API api = new API(path))
					{
						loginInfo = Factory.GameCenter.Generate(api.LoadLoginInfo(), api.ErrorsOccurred);
					}

					Model.Raw.CSIS.Info info = CSIS.Load(loginInfo.realm);
					loginInfo.version = Factory.CSIS.Version.Generate(info);
					loginInfo.build = Factory.CSIS.Build.Generate(info);
					Logger.Log($"[GameCenter][LoginInfo] realm='{loginInfo.realm}' version='{loginInfo.version.ToString()}'");
					// Set last, so if any step throws, the flag stays false and a later call
					// repeats the whole sequence.
					IsInitialized = true;
				}
			}

			public static Boolean IsRequired()
			{
				// True when the game center is installed and initialization has run, but Version
				// still equals Talritra.Version.Zero.
				return
					Executable.IsInstalled &&
					IsInitialized &&
					Version == Talritra.Version.Zero;
			}
			#endregion

		}

		public static class Korabli
		{
			#region Paths

			public static String[] Paths => Storage.ProgramData.TalritraGroup.GameCenter.apps.mk.Paths;

			#endregion

			#region Clients

			public static Model.Client[] Clients
			{
				get
				{
					String[] paths = Paths;
					System.Collections.Generic.List<Model.Client> result = new System.Collections.Generic.List<Model.Client>();
					foreach (String path in paths)
					{
						try
						{
							// Each path is tried on its own: a load that throws is logged and
							// skipped, and a null result is dropped, so the other clients still
							// appear.
							Model.Client client = Storage.TalritraGameCenter.Game.Load(path);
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

			#endregion

		}
	}
}
