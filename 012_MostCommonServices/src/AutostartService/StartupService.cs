/*
 * Turns starting with Windows on and off by writing or removing one value under the current user's
 * Run key, and reports whether that value exists; registry errors are logged, not thrown.
 */
using System;
using Microsoft.Win32;
using Talritra;

namespace Most.Common.Services.AutostartService
{
	/// <summary>
	/// Starting with Windows through the current user's Run key, which holds the quoted path of the
	/// running executable.
	/// </summary>
	public class StartupService : IStartupService
	{
		private const string RunKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
		private const string ValueName = "Most";

		public void SetStartupEnabled(bool isEnabled)
		{
			try
			{
				using var runKey = Registry.CurrentUser.CreateSubKey(RunKeyPath, true);
				if (isEnabled)
				{
					// The path is quoted so that a folder with spaces still reads as one command,
					// and enabling again overwrites the value.
					runKey.SetValue(ValueName, $"\"{Environment.ProcessPath}\"");
				}
				else if (runKey.GetValue(ValueName) != null)
				{
					runKey.DeleteValue(ValueName, false);
				}
				Logger.Log($"Автозапуск {(isEnabled ? "включен" : "выключен")}");
			}
			catch (Exception ex)
			{
				Logger.Log("Ошибка при изменении автозапуска", ex);
			}
		}

		public bool IsStartupEnabled()
		{
			try
			{
				using var runKey = Registry.CurrentUser.OpenSubKey(RunKeyPath, false);
				// A missing key gives null and counts as not enabled.
				return runKey?.GetValue(ValueName) != null;
			}
			catch (Exception ex)
			{
				Logger.Log("Ошибка при чтении автозапуска", ex);
				return false;
			}
		}
	}
}
