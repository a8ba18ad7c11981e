/*
 * Moves the UI to the section named by a NavigationDirection value and logs each step. It does
 * this by running static navigation commands on the WPF dispatcher at idle priority. Unknown
 * values are only logged.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Most.Common.Services.NavigationService;
using Talritra;
using Most.UI.Commands;

namespace Most.UI.Services.NavigationService
{
	public class NavigationService : INavigationService
	{
		/// <summary>
		/// The task completes once the dispatcher has run the callback, and failures are logged
		/// rather than rethrown.
		/// </summary>
		public async Task NavigateToAsync(NavigationDirection section, bool? forcedNavigate = null)
		{
			// ApplicationIdle priority holds the switch back until higher-priority dispatcher
			// work, such as input and rendering, is done.
			try
			{
				// Выполняем навигацию через UI-поток для безопасности
				await Application.Current.Dispatcher.InvokeAsync(() =>
				{
					try
					{
						switch (section)
						{
							case NavigationDirection.Modifications:
								// Only this case passes forcedNavigate on to its command.
								NavigationMenuCommands.SelectModificationsItem.Execute(forcedNavigate);
								Logger.Log("[NavigationService] Переход на вкладку 'Модификации'");
								break;

							case NavigationDirection.Information:
								// Order matters here: the settings section opens first, and then
								// its information sub-item is chosen.
								NavigationMenuCommands.SelectSettingsItem.Execute(null);
								SettingsMenuCommands.SelectInformationItem.Execute(null);
								Logger.Log("[NavigationService] Переход на вкладку 'Информация'");
								break;

							case NavigationDirection.Settings:
								NavigationMenuCommands.SelectSettingsItem.Execute(null);
								Logger.Log("[NavigationService] Переход на вкладку 'Настройки'");
								break;

							case NavigationDirection.ClientSelection:
								NavigationMenuCommands.SelectClientsItem.Execute(null);
								Logger.Log("[NavigationService] Переход на вкладку 'Выбор клиета'");
								break;

							// The refresh task is discarded, so the callback does not wait for the
							// calendar to finish loading.
							case NavigationDirection.Forward:
								// The calendar page, after a logout, is loaded again from the start.
								_ = ServiceLocator.GetService<ViewModels.ICalendarViewModel>().RefreshAsync();
								Logger.Log("[NavigationService] Повторная загрузка календаря");
								break;

							default:
								Logger.Log($"[NavigationService] Неизвестный раздел для навигации: {section}");
								break;
						}
					}
					catch (Exception ex)
					{
						Logger.Log($"[NavigationService] Ошибка навигации к разделу {section}: {ex.Message}");
					}
				}, DispatcherPriority.ApplicationIdle);
			}
			catch (Exception ex)
			{
				Logger.Log($"[NavigationService] Критическая ошибка при навигации: {ex.Message}");
			}
		}
	}
}
