namespace Most.UI.Helpers
{
    using System;
    using System.Windows;

    using Common.Services.AutostartService;
    using Common.Services.AutoupdateServise;
    using Common.Services.ConflictResolver;
    using Common.Services.NavigationService;
    using Common.Services.ReportServices;
    using Common.Services.StatesService;
    using Common.Services.TrayService;
    using Common.Services.ZipArchiverService;

    using Engine;
    using Engine.Services;

    using Game.Model.Raw;

    using Infrastructure.MVVM;

    using Microsoft.Extensions.DependencyInjection;

    using NewYearAnimation.Config;
    using NewYearAnimation.Services;

    using VictoryDayAnimation.Config;
    using VictoryDayAnimation.Services;

    using Services.AutoUpdateService;
    using Services.ConflictResolver;
    using Services.ModUpdateDataProvider;
    using Services.NavigationService;
    using Services.Report;

    using UI.View;
    using UI.ViewModel.Settings;

    using WomensDayAnimation.Config;
    using WomensDayAnimation.Services;

    using SnowPlowVehicleType = NewYearAnimation.Config.SnowPlowVehicleType;
    using ISnowAnimationService = NewYearAnimation.Services.ISnowAnimationService;
    using SnowAnimationConfig = NewYearAnimation.Config.SnowAnimationConfig;

    public static class ServiceLocatorExtension
    {
        public static void ConfigureServices(this ServiceCollection services)
        {
            var isCurrentConfigForTanks = true;
#if CPL_Tanks
            isCurrentConfigForTanks = true;
#elif CPL_Racing
            isCurrentConfigForTanks = false;
#endif
            
            services.AddSingleton<IViewManager>(_ => new ViewManager(new ViewManagerConfig()));
            services.AddSingleton<ITrayService, TrayService>();
            services.AddSingleton<ISettingsService, SettingsService>();
            services.AddSingleton<IStartupService, StartupService>();
            services.AddSingleton<IConflictResolver, ConflictResolver>();
            services.AddSingleton<INavigationService>(provider =>
                Application.Current.Dispatcher.Invoke(() => new NavigationService())
            );
            services.AddSingleton<IModUpdateDataProviderLogger>(_ => new ModUpdateDataProviderLogger());
            
            services.AddSingleton<IModUpdateLogger>(_ => new CommonModUpdateLogger());
            
            services.AddSingleton<ISnowAnimationService>(_ => 
            {
                var vehicleType = isCurrentConfigForTanks ? SnowPlowVehicleType.Tank : SnowPlowVehicleType.Ship;
                return new SnowAnimationServiceFinal(new SnowAnimationConfig(vehicleType));
            }
            );
            
            services.AddSingleton<IGarlandService>(_ =>

                new Most.NewYearAnimation.Services.Animation.WireBasedGarlandService(new GarlandConfig())
            );
            services.AddSingleton<VictoryDayAnimation.Services.IAnimationService>(_ =>
            {
                var vehicleType = isCurrentConfigForTanks ? VehicleTypeEnum.Tank : VehicleTypeEnum.Ship;
                return new VictoryDayAnimation.Services.AnimationService(new VictoryDayAnimation.Config.AnimationConfig(vehicleType));
            }
            );
            services.AddSingleton<WomensDayAnimation.Services.IAnimationService>(_ =>
            {
                var vehicleType = isCurrentConfigForTanks ? WomensDayVehicleTypeEnum.Tank : WomensDayVehicleTypeEnum.Ship;

                return new WomensDayAnimation.Services.AnimationService(new WomensDayAnimation.Config.AnimationConfig(vehicleType));
            }
            );
            services.AddSingleton<IStatusManager, StatusManager>();
            services.AddSingleton<IVersionChecker, VersionChecker>();
            services.AddSingleton<IUpdateProcessManager, UpdateProcessManager>();
            services.AddSingleton<IClientChecker, ClientChecker>();
            
            services.AddSingleton<IModAutoUpdateService>(provider =>
            {
                var updateDataProvider = provider.GetService<IModUpdateDataProvider>();
                var logger = provider.GetService<IModUpdateLogger>();
                var updateInterval = provider.GetService<ISettingsService>()?.CurrentSettings?.AutoUpdateInterval ?? 1800000; //default 30min

                return new ModAutoUpdateService(updateDataProvider, logger, updateInterval);
            });


            services.AddSingleton<IModUpdateDataProvider>(provider =>
            {
                var trayService = provider.GetService<ITrayService>();
                var logger = provider.GetService<IModUpdateDataProviderLogger>();
                var statusManager = provider.GetService<IStatusManager>();
                var versionChecker = provider.GetService<IVersionChecker>();
                var updateProcessManager = provider.GetService<IUpdateProcessManager>();
                var clientChecker = provider.GetService<IClientChecker>();
                Func<Handlers.Clients.KillClient> clientKiller = () => new Handlers.Clients.KillClient();

                return new ModUpdateDataProvider(trayService, logger, clientKiller, statusManager, versionChecker, updateProcessManager, clientChecker);
            });
            services.AddSingleton<Handlers.Application.ApplicationStateProcessor>();
            services.AddSingleton<Handlers.Modifications.ModificationsHandlers>();
            services.AddSingleton<Handlers.Modifications.StateProcessor>();
            services.AddSingleton<ModificationsView>();
            services.AddSingleton<MediaPlayer>();
            services.AddTransient<SettingsViewModel>();

            services.AddSingleton<Factories.MainWindowFactory>();
            services.AddTransient<InformationViewModel>(); 

            services.AddSingleton<Handlers.Modifications.ModificationsHandlers>();

            services.AddSingleton<IModificationsDataProvider>(_ => new ModificationsDataProvider(null));
            services.AddSingleton<ILogCollectorService>(provider => new LogCollectorService(provider.GetService<IModificationsDataProvider>()));
            services.AddSingleton<IZipArchiverService, ZipArchiverService>();
            services.AddSingleton<Common.Services.ReportServices.Security.IReportSecurityProvider, Common.Services.ReportServices.Security.ReportSecurityProvider>();
            services.AddSingleton<IReportService, ReportService>();
            services.AddSingleton<IReportRunnerService>(provider =>
            {
                var reportService = provider.GetService<IReportService>();
                var trayService = provider.GetService<ITrayService>();

                return new ReportRunnerService(reportService, trayService);
            });
            
            services.AddSingleton<IStatesService, StatesService>();
            services.AddTransient<MainWindowView>();

            // Presets, sign-in, the calendar page and the theme.
            services.AddSingleton<Common.Services.Presets.IPresetsProvider, Services.Presets.LocalPresetsProvider>();
            services.AddSingleton<Common.Services.AuthenticationService.ISessionStorage>(_ => new Common.Services.AuthenticationService.SessionStorage());
            services.AddSingleton<Common.Services.AuthenticationService.Challenge.IPowSolver, Common.Services.AuthenticationService.Challenge.PowSolver>();
            services.AddSingleton<Common.Services.SystemInfo.IWindowsSystemInfoService, Common.Services.SystemInfo.WindowsSystemInfoService>();
            services.AddSingleton<Common.Services.Initialization.IInitializationCoordinator, Common.Services.Initialization.InitializationCoordinator>();
            services.AddSingleton<Common.Services.AuthenticationService.IAuthenticationService, Common.Services.AuthenticationService.AuthenticationService>();
            services.AddSingleton<Services.Scripts.IScriptLoader, Services.Scripts.ResourceScriptLoader>();
            services.AddSingleton<Services.Calendar.IWebViewProvider, Services.Calendar.LazyWebViewProvider>();
            services.AddSingleton<Services.Calendar.ICalendarStateService, Services.Calendar.CalendarStateService>();
            services.AddSingleton<Services.Calendar.ICalendarPageService, Services.Calendar.CalendarPageService>();
            services.AddSingleton<Services.Calendar.ICalendarSessionService, Services.Calendar.CalendarSessionService>();
            services.AddSingleton<Services.Calendar.ICalendarNavigationService, Services.Calendar.CalendarNavigationService>();
            services.AddSingleton<Services.Calendar.ICalendarThemeService, Services.Calendar.CalendarThemeService>();
            services.AddSingleton<Services.Calendar.ICalendarOrchestrator, Services.Calendar.CalendarOrchestrator>();
            services.AddSingleton<ViewModels.ICalendarViewModel, ViewModels.CalendarViewModel>();
            services.AddSingleton<CalendarView>();
            services.AddSingleton<Interfaces.IThemeService, Services.ThemeService>();
            services.AddSingleton<Services.IThemeConfigurationService, Services.ThemeConfigurationService>();
            services.AddSingleton<Services.IThemeDebugWindowService, Services.ThemeDebugWindowService>();
        }
    }
}
