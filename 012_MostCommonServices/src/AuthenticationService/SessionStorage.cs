using System;
using System.IO;
using System.Threading.Tasks;
using Most.Engine.Services;
using Newtonsoft.Json;
using Talritra;

namespace Most.Common.Services.AuthenticationService
{
	/// <summary>
	/// Keeps the signed-in session as JSON in one file in the settings folder. The text is protected
	/// with SettingsService.Protect (DPAPI, current Windows user) the way Settings keeps the report
	/// password: without a registered SettingsService it is kept as is, with a warning in the log;
	/// where DPAPI fails (not Windows) Protect gives null and nothing is saved.
	/// </summary>
	public class SessionStorage : ISessionStorage
	{
		private const string FileName = "session.dat";

		/// <summary>
		/// Null: the folder of the settings file (ISettingsService.SettingsDirectory).
		/// </summary>
		private readonly string _folder;
		private string _logFormat = "{0}";

		public SessionStorage(string folder = null)
		{
			_folder = folder;
		}

		public string LogFormat
		{
			set => _logFormat = value ?? "{0}";
		}

		private string FilePath => Path.Combine(_folder ?? ServiceLocator.GetService<ISettingsService>().SettingsDirectory, FileName);

		/// <summary>
		/// Null when no SettingsService is registered (or the locator isn't set up).
		/// </summary>
		private static SettingsService Protector
		{
			get
			{
				try
				{
					return ServiceLocator.GetService<ISettingsService>() as SettingsService;
				}
				catch
				{
					return null;
				}
			}
		}

		public async Task SaveSessionAsync(UserSession session)
		{
			try
			{
				var text = JsonConvert.SerializeObject(session);
				var protector = Protector;
				if (protector != null)
				{
					text = protector.Protect(text);
					if (text == null)
					{
						Logger.Log(string.Format(_logFormat, "Не удалось зашифровать сессию, сессия не сохранена"));
						return;
					}
				}
				else
				{
					Logger.Log(string.Format(_logFormat, "SettingsService недоступен для шифровки сессии. Сессия сохранена в открытом виде"));
				}
				var path = FilePath;
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				await File.WriteAllTextAsync(path, text);
			}
			catch (Exception ex)
			{
				Logger.Log(string.Format(_logFormat, "Ошибка сохранения сессии"), ex);
			}
		}

		public async Task<UserSession> LoadSessionAsync()
		{
			try
			{
				var path = FilePath;
				if (!File.Exists(path))
				{
					return null;
				}
				var text = await File.ReadAllTextAsync(path);
				var protector = Protector;
				if (protector != null)
				{
					// Unprotect logs its own failure and gives null.
					text = protector.Unprotect(text);
					if (text == null)
					{
						return null;
					}
				}
				return JsonConvert.DeserializeObject<UserSession>(text);
			}
			catch (Exception ex)
			{
				Logger.Log(string.Format(_logFormat, "Ошибка чтения сохраненной сессии"), ex);
				return null;
			}
		}

		public Task ClearSessionAsync()
		{
			try
			{
				var path = FilePath;
				if (File.Exists(path))
				{
					File.Delete(path);
				}
			}
			catch (Exception ex)
			{
				Logger.Log(string.Format(_logFormat, "Ошибка удаления сохраненной сессии"), ex);
			}
			return Task.CompletedTask;
		}
	}
}
