/*
 * Creates the settings view with a view model built from the settings, startup and decoration
 * services, and sets the clients collection on that view model after it is constructed.
 */
using Talritra.Interfaces;
using Most.Common.Services.AutostartService;
using Most.Engine.Model;
using Most.Engine.Services;
using Most.UI.View.Settings;
using Most.UI.ViewModel.Settings;

namespace Most.UI.Factories.Settings
{
  public static class SettingsFactory
  {
    public static SettingsView View(Clients clients, ISettingsService settingsService, IStartupService startupService, IDecorationService decorationService)
    {
      return new SettingsView
		{
			ViewModel = new SettingsViewModel(settingsService, startupService, decorationService)
			{
				Clients = clients
			}
		};
    }
  }
}
