/*
 * Builds the application's top-level views and exposes them as properties for handlers and
 * settings to reach. The constructor pulls services from ServiceLocator and creates each view
 * through its factory, feeding in parts of the saved configuration. Show then attaches handlers,
 * brings the window forward and starts mod auto-updates when the setting asks for it.
 * WindowConfiguration reads the current state back in the same shape for saving.
 */
using System;
using Talritra;
using Talritra.Application;
using Talritra.Application.Model;
using static Most.Background.Application.Model;
using Most.Common.Services.AutoupdateServise;
using Most.Common.Services.AutostartService;
using Most.Engine.Services;
using Most.UI.Commands;
using Most.UI.Factories;
using Most.UI.Factories.Settings;
using Most.UI.Handlers.Application;
using Most.UI.Handlers.Modifications;
using Most.UI.View;
using Most.UI.View.Application;
using Most.UI.View.Clients;
using Most.UI.View.Configurations;
using Talritra.Interfaces;

namespace Most.UI
{
    public class MainView
    {
        private CurrentApplication _currentApp => ServiceLocator.GetService<CurrentApplication>();

        public MainView(AppConfiguration configuration)
        {
            MainWindowFactory windowFactory = ServiceLocator.GetService<MainWindowFactory>();
            ApplicationStateProcessor applicationHandler = ServiceLocator.GetService<ApplicationStateProcessor>();
            ISettingsService settingsService = ServiceLocator.GetService<ISettingsService>();
            IStartupService startupService = ServiceLocator.GetService<IStartupService>();
            StateProcessor stateProcessor = ServiceLocator.GetService<StateProcessor>();
            var decorationService = ServiceLocator.GetService<IDecorationService>();

            // The chained assignment stores one ApplicationView both on the state processor and in
            // Application, and it must exist before the next line because the window factory
            // receives it.
            Application = applicationHandler.View = ApplicationFactory.View();
            // The created window is also registered as the current application's main window.
            _currentApp.MainWindow.Window = MainWindow = windowFactory.View(configuration.Options, settingsService, stateProcessor, Application);
            Clients = ClientsFactory.View(configuration.Clients);
            Configurations = ConfigurationsFactory.View();
            Modifications = ModificationsFactory.View(configuration.MediaPlayer);
            // Settings receives Clients.Model, so Clients has to be built before this line.
            Settings = SettingsMainViewFactory.View(Clients.Model, configuration.Options, settingsService, startupService, decorationService);
        }

        /// <summary>
        /// Each read builds a new snapshot: the window's current options, clients converted from
        /// the view model, and the player model.
        /// </summary>
        public AppConfiguration WindowConfiguration => new AppConfiguration
        {
            Options = MainWindow.MainViewModel.WindowOptions,
            Clients = Engine.Factory.Model.Clients.Generate(Clients.Model),
            MediaPlayer = Modifications.PlayerModel
        };

        public ApplicationHandlers Handler { get; set; }

        public ClientsView Clients { get; set; }

        public ConfigurationsView Configurations { get; set; }

        public ModificationsView Modifications { get; set; }

        public SettingsMainView Settings { get; set; }

        public MainWindowView MainWindow { get; set; }

        public ApplicationView Application { get; set; }

        public void Show()
        {
            // Handlers are created on every Show call, replacing any earlier set, and reach into
            // the views the constructor built.
            Handler = new ApplicationHandlers(this);

            UpdateAppIcon();
            MainWindow.Show();
            MainWindow.Activate();
            // Setting Topmost and then clearing it raises the window above others while leaving it
            // an ordinary window afterwards.
            MainWindow.Topmost = true;
            MainWindow.Topmost = false;
            MainWindow.Focus();
            Application.State = States.Repair;

            SettingsMenuCommands.Initialize();
            ISettingsService settingsService = ServiceLocator.GetService<ISettingsService>();
            IModAutoUpdateService modAutoupdateServise = ServiceLocator.GetService<IModAutoUpdateService>();

            // Auto-updates start only when the current setting is on; otherwise nothing starts
            // them here.
            if (settingsService.CurrentSettings.AutoUpdateMods)
            {
                modAutoupdateServise.StartAutoUpdates();
            }
        }

        private void UpdateAppIcon()
        {
            // The pack URI loads the icon compiled into the Most assembly rather than from disk.
            MainWindow.Icon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Most;component/Resources/Korabli.Most.ico", System.UriKind.RelativeOrAbsolute));
        }
    }
}
