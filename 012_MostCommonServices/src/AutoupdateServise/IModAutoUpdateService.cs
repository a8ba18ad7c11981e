using System;

namespace Most.Common.Services.AutoupdateServise
{
	/// <summary>
	/// Runs mod update checks, either once on demand or as periodic background checks.
	/// </summary>
	public interface IModAutoUpdateService
	{
		/// <summary>
		/// Запускает цикл проверки и обработки обновлений.
		/// </summary>
		/// <param name="isManualCheck">True, если проверка запущена пользователем.</param>
		void RunUpdateCheck(bool isManualCheck = false);

		/// <summary>
		/// Запуск фоновых периодических проверок
		/// </summary>
		void StartAutoUpdates();

		/// <summary>
		/// Остановка фоновых периодических проверок
		/// </summary>
		void StopAutoUpdates();

		/// <summary>
		/// Raised after updates have been installed.
		/// </summary>
		event EventHandler UpdatesInstalled;
	}
}
