/*
 * Creates main window views. The four services are given once at construction and passed to every
 * window this factory creates. The settings service, install state processor, application view and
 * options are given separately on each call.
 */
using Most.Engine.Services;
using Most.UI.Handlers.Modifications;
using Most.UI.View;

using Most.Common.Services.NavigationService;
using Most.Common.Services.ReportServices;
using Most.Common.Services.AutoupdateServise;
using Most.Common.Services.TrayService;
using Talritra.Application.Handler;
using Talritra.Application.Model;
using Talritra.Interfaces;
using Most.Modification.Install;
using Most.UI.View.Application;

namespace Most.UI.Factories
{
  public class MainWindowFactory
  {
    private readonly ITrayService _trayService;
    private readonly IReportRunnerService _reportRunnerService;
    private readonly IModAutoUpdateService _modAutoUpdateService;
    private readonly INavigationService _navigationService;

    public MainWindowFactory(ITrayService trayService,
                             IReportRunnerService reportRunnerService,
                             IModAutoUpdateService modAutoUpdateService,
                             INavigationService navigationService)
    {
      _trayService = trayService;
      _reportRunnerService = reportRunnerService;
      _modAutoUpdateService = modAutoUpdateService;
      _navigationService = navigationService;
    }

    /// <summary>
    /// Each call builds a new window. Its languages list and menu view model are then filled in
    /// only if missing, because both Build methods leave existing models untouched.
    /// </summary>
    public MainWindowView View( MainWindowOptions options, ISettingsService settingsService,
                               StateProcessor stateInstall, ApplicationView applicationView )
    {
		var view = new MainWindowView( settingsService, stateInstall,
			_trayService, _reportRunnerService, applicationView,
			 _modAutoUpdateService, _navigationService, options );

		LanguagesFactory.Build( view.Languages );
		MenuFactory.Build( view.Menu );
		return view;
	}
  }
}
