/*
 * Creates the settings main view and fills the shared Context.SettingsContext with the four
 * settings pages and the settings menu. The pages are created and stored before the main view
 * exists. The menu is built last because its holder is the new main view. Each call replaces every
 * page stored in the context.
 */
using Talritra.Application.Model;
using Talritra.Interfaces;
using Most.Common.Services.AutostartService;
using Most.Engine.Model;
using Most.Engine.Services;
using Most.UI.View;
using Most.UI.View.Settings;
using Most.UI.ViewModel;
using Most.UI.ViewModel.Settings;
using Most.UI.Factories.Settings;

namespace Most.UI.Factories
{
   public static class SettingsMainViewFactory
   {
      public static SettingsMainView View(Clients clients, MainWindowOptions options, ISettingsService settingsService, IStartupService startupService, IDecorationService decorationService)
      {
         Context.SettingsContext.SettingsView = SettingsFactory.View(clients, settingsService, startupService, decorationService);
         Context.SettingsContext.InformationView = InformationFactory.View(clients);
         Context.SettingsContext.TraceRouteView = TraceRouteFactory.View();
         Context.SettingsContext.UpdatesView = UpdatesFactory.View(clients, options);

         SettingsMainView view = new SettingsMainView();
         // Build returns the same menu instance it is given, so the context holds the view's own
         // menu.
         Context.SettingsContext.SettingsMenuView = SettingsMenuFactory.Build(view.Menu, view);

         return view;
      }
   }
}
