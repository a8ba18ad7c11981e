/*
 * Converts client settings between the raw name-value list used for storage and the typed engine
 * settings object. Names are compared exactly and case-sensitively. Values are parsed with bool or
 * int TryParse, and a value that fails to parse leaves the property at whatever the new Settings
 * object holds. Writing emits all five settings in a fixed order through ToString, so "True" and
 * "False" read back as booleans.
 */
using System.Collections.Generic;
using Most.Game.Model.Raw;

namespace Most.Engine.Factory.Model
{
	public static class Settings
	{
		/// <summary>
		/// nameof makes each stored key equal to its constant's name, for example "EnableStartup".
		/// </summary>
		private const string EnableStartup = nameof(EnableStartup);
		private const string AutoUpdateMods = nameof(AutoUpdateMods);
		private const string AutoUpdateInterval = nameof(AutoUpdateInterval);
		private const string MinimizeToTrayInsteadClosing = nameof(MinimizeToTrayInsteadClosing);
		private const string DeleteModConfigurationFilesOnInstall = nameof(DeleteModConfigurationFilesOnInstall);

		public static Engine.Model.Settings Generate(List<Setting> rawModel)
		{
			var settings = new Engine.Model.Settings();
			if (rawModel != null)
			{
				foreach (var setting in rawModel)
				{
					// Names outside the five are ignored. When a name appears twice, the last
					// value that parses wins.
					if (setting.Name.Equals(DeleteModConfigurationFilesOnInstall))
					{
						var value = false;
						if (bool.TryParse(setting.Value, out value))
						{
							settings.DeleteModConfigurationFilesOnInstall = value;
						}
					}
					if (setting.Name.Equals(EnableStartup))
					{
						var value = false;
						if (bool.TryParse(setting.Value, out value))
						{
							settings.EnableStartup = value;
						}
					}
					if (setting.Name.Equals(AutoUpdateMods))
					{
						var value = false;
						if (bool.TryParse(setting.Value, out value))
						{
							settings.AutoUpdateMods = value;
						}
					}
					if (setting.Name.Equals(AutoUpdateInterval))
					{
						var value = 1800000;
						// The interval must be a whole number such as "1800000"; text like "30m"
						// fails to parse and keeps the current value.
						if (int.TryParse(setting.Value, out value))
						{
							settings.AutoUpdateInterval = value;
						}
					}
					if (setting.Name.Equals(MinimizeToTrayInsteadClosing))
					{
						var value = false;
						if (bool.TryParse(setting.Value, out value))
						{
							settings.MinimizeToTrayInsteadClosing = value;
						}
					}
				}
			}

			return settings;
		}

		public static List<Setting> Generate(Engine.Model.Settings model)
		{
			List<Setting> settings = null;

			// A null model gives a null list rather than an empty one.
			if (model is null)
			{
				return settings;
			}

			settings = new List<Setting>
			{
				new Setting(DeleteModConfigurationFilesOnInstall, model.DeleteModConfigurationFilesOnInstall.ToString()),
				new Setting(AutoUpdateMods, model.AutoUpdateMods.ToString()),
				new Setting(EnableStartup, model.EnableStartup.ToString()),
				new Setting(AutoUpdateInterval, model.AutoUpdateInterval.ToString()),
				new Setting(MinimizeToTrayInsteadClosing, model.MinimizeToTrayInsteadClosing.ToString())
			};

			return settings;
		}
	}
}
