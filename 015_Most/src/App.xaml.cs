/*
 * Starts the WPF application and lets only one copy run: a duplicate start sends an activation
 * message to the running copy and shuts down. For the first instance, it sets up the logger and DI
 * container, then starts the update coordinator and the periodic self-update check. Initialization
 * and creation of the main view are queued on the dispatcher while a splash shows on its own
 * thread. When those two tasks and the splash's minimum show time have all finished, the splash
 * closes and the main window appears. On exit or session end the first instance saves the window
 * configuration and uninitializes once, guarded by _stateSaved.
 */
using Talritra;
using Talritra.Application;
using Talritra.Application.Interfaces;
using Talritra.Application.Model;
using Talritra.Interfaces;
using Talritra.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using Most.Common.Services.AutoupdateServise;
using Most.Common.Services.TrayService;
using Most.Common.Services.UpdateCoordinator;
using Most.Common.Services.WindowCloseStrategy;
using Most.Configuration.Storage.Raw;
using Most.Helpers;
using Most.Services;
using Most.UI;
using Most.UI.Helpers;
using Most.UI.Services;
using Most.UI.Services.ModUpdateDataProvider;
using Most.Views;
using Most.Web;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Language = Talritra.Application.Language;
using TalritraProcess = Talritra.Process;

namespace Most;

public partial class App
{
    /// <summary>
    /// Resolved from the service locator on every access, so it only works after InitServices has
    /// configured the container.
    /// </summary>
    private CurrentApplication _currentApp => ServiceLocator.GetService<CurrentApplication>();
    private Talritra.Interfaces.ILogger _logger;
    /// <summary>
    /// Set by SaveApplicationState before it saves, so a second call from OnExit after
    /// OnSessionEnding does nothing.
    /// </summary>
    private bool _stateSaved;

    /// <summary>
    /// Async void: the code after the await, including base.OnStartup, runs only once the three
    /// start-up tasks have finished.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        // Ранняя регистрация UnhandledException handler (CRT-08)
        // Выполняется ДО всего остального, чтобы исключения в инициализации попадали в лог
        AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
        {
            // ExceptionObject need not be an Exception; then ex is null and both lines log with
            // empty values.
            var ex = args.ExceptionObject as Exception;
            Logger.Log($"[CRITICAL] Unhandled Exception: {ex}");
            Logger.Log($"[CRITICAL] StackTrace: {ex?.StackTrace}");
            // A failing flush is swallowed so the handler itself does not throw while the process
            // is going down.
            try
            {
                Logger.Flush();
            }
            catch
            {
            }
        };

        DispatcherUnhandledException += (sender, args) =>
        {
            Logger.Log($"[CRITICAL] Dispatcher Exception: {args.Exception}");
            Logger.Log($"[CRITICAL] StackTrace: {args.Exception.StackTrace}");
            // Marking the exception handled keeps the application running after a UI-thread
            // exception instead of terminating it.
            args.Handled = true;
            Logger.Flush();
        };

        // 1. ПРОВЕРКА ДУБЛИКАТОВ
        if (!SingleInstanceManager.IsFirstInstance())
        {
            // InitServices never runs in a duplicate, so its logger is made here.
            InitLogger(Talritra.Most.Data.Path);
            _logger?.Log("Приложение уже запущено - отправляем команду активации");
            SingleInstanceManager.ActivateRunningInstance();
            // The duplicate shuts down before the container is built or the pipe listener starts.
            Shutdown();
            return;
        }

        // 2. НАЧИНАЕМ ПРОСЛУШИВАНИЕ ДЛЯ ДУБЛИКАТОВ
        SingleInstanceManager.StartListening();

        // 3. Инициализация (только для первого экземпляра)
        try
        {
            // Must run first, because everything below, and _currentApp, resolves services through
            // ServiceLocator.
            InitServices();

            var updateCoordinator = ServiceLocator.GetService<IUpdateCoordinator>();
            updateCoordinator?.Start();
            // The app's own update check runs every 6 hours from start-up until exit.
            ServiceLocator.GetService<IApplicationAutoUpdateService>()?.StartPeriodicCheck(TimeSpan.FromHours(6));

            // The constructor starts the splash thread at once, so the splash is visible while the
            // tasks below run.
            var splash = new Splash();

            // Both dispatcher tasks are queued at Background priority, so they run in this order
            // once the dispatcher is idle. MinimumShowTimeTask is a new delay that starts counting
            // at this point.
            var tasks = new[]
            {
                InitAppTask(e.Args),
                CreateMainViewTask(),
                splash.MinimumShowTimeTask
            };

            SystemEvents.SessionEnding += OnSessionEnding;

            // ContinueWith is given no scheduler, so the continuation runs on a thread-pool
            // thread; that is why ShowMainView and Splash.Close marshal to their dispatchers. If
            // any task faulted or was cancelled, the splash stays open and no main view is shown,
            // yet the await still completes normally.
            await Task.WhenAll(tasks).ContinueWith(task =>
            {
                if (!task.IsFaulted && !task.IsCanceled)
                {
                    splash.Close();
                    ShowMainView();

                    // Sends an activation message to this instance's own pipe, so the listener
                    // brings the main window to the front the same way it does for a duplicate
                    // start.
                    SingleInstanceManager.ActivateRunningInstance();
                }
            });
        }
        catch (Exception ex)
        {
            // Errors from InitServices or starting the updaters are only logged; base.OnStartup
            // still runs.
            _logger?.Log(ex);
        }

        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        try
        {
            var updateCoordinator = ServiceLocator.GetService<IUpdateCoordinator>();
            updateCoordinator?.Stop();

            // A duplicate never saves, so an early-exiting second copy cannot overwrite the
            // running copy's configuration.
            if (SingleInstanceManager.IsThisInstanceFirst())
            {
                SaveApplicationState();
            }
        }
        catch (Exception ex)
        {
            _logger?.Log($"Ошибка при завершении приложения: {ex.Message}");
        }

        base.OnExit(e);
    }

    /// <summary>
    /// Инициализирует все необходимые сервисы.
    /// </summary>
    private void InitServices()
    {
        // One data path feeds the raw configuration storage, the logger and the DI registrations.
        string dataPath = Talritra.Most.Data.Path;
        Most.Configuration.Storage.Raw.Storage.Path = dataPath;

        InitLogger(dataPath);

        ServiceLocator.ConfigureServices(services => ConfigureServices(dataPath, services));
    }

    private void InitLogger(string dataPath)
    {
        try
        {
            // The logger is built outside the container and registered into it later as an
            // existing instance.
            _logger = new AppLogger(dataPath);
        }
        catch (Exception ex)
        {
            // If AppLogger's constructor throws, the fallback logger is built with the same path
            // and the exception, and a warning goes to the console.
            _logger = new FallbackLogger(dataPath, ex);
            Console.WriteLine($"[WARN] AppLogger не инициализирован: {ex.Message}");
        }
    }

    /// <summary>
    /// Инициализирует состояние приложения.
    /// </summary>
    /// <param name="args">Аргументы командной строки.</param>
    private void InitializeApplication(string[] args)
    {
        // Two languages are offered: the Russian dictionary is looked up through Language.Find,
        // while the Belarusian one is a new dictionary loaded from a relative resource URI.
        Language.Languages = new List<Talritra.Application.Model.Language>
        {
            new(
                "ru-RU",
                "Русский",
                Language.Find("/Resources/lang.ru-RU.xaml")),
            new(
                "be-BY",
                "Беларускі",
                new() { Source = new("/Resources/lang.be-BY.xaml", UriKind.Relative) })
        };

        // The cache URL and preferred version come from the command line, and the root URL from
        // the network configuration; all three go to Host.Initialize.
        ArgsParserHelper.Parse(args, out string cacheUrl, out string preferredVersion);
        string rootUrl = ConfigurationHelper.GetConfiguration(ConfigurationType.Network);
        Host.Initialize(cacheUrl, rootUrl, preferredVersion);
        _logger?.Log($"cacheUrl: {cacheUrl}");
        _logger?.Log($"rootUrl: {rootUrl}");
        _logger?.Log($"preferredVersion: {preferredVersion}");

        // Gives CurrentApplication its id, the info of this executable's assembly and the data
        // path; the log lines below read them back.
        _currentApp.Initialize(Talritra.Most.Data.Id, AssemblyInfo.Create(), Talritra.Most.Data.Path);

        _logger?.Log($"Start: {_currentApp.AssemblyInfo.Assembly.Location}");
        _logger?.Log($"Id: {_currentApp.Id.ToString().ToUpper()}");
    }

    /// <summary>
    /// Called only from SaveApplicationState: it uninitializes the current application, closes the
    /// single-instance pipe, then runs the application's RunOnClose setting through
    /// TalritraProcess.Run.
    /// </summary>
    private void Uninitialize()
    {
        _currentApp.Uninitialize();
        _logger?.Log("Close");
        SingleInstanceManager.Cleanup();
        TalritraProcess.Run(_currentApp.RunOnClose);
    }

    /// <summary>
    /// Настрайвает сервисы DI-контейнера.
    /// </summary>
    /// <param name="dataPath">Путь к папке данных приложения.</param>
    /// <param name="services">DI-контейнер.</param>
    private void ConfigureServices(string dataPath, ServiceCollection services)
    {
        services.AddSingleton<CurrentApplication>();
        services.AddSingleton<IDialogService, DialogService>();
        services.AddSingleton<Talritra.Interfaces.IDecorationService, DecorationService>();
        // Asked by OnSessionEnding and by the single-instance activation.
        services.AddSingleton<IWindowCloseStrategy, Most.Common.Services.WindowCloseStrategy.WindowCloseStrategy>();
        // Registers the logger already built by InitLogger, so InitServices must call InitLogger
        // before configuring the container.
        services.AddSingleton(x => _logger);
        services.AddSingleton<IUpdateCoordinator>(provider => new UpdateCoordinator(provider.GetService<Talritra.Interfaces.ILogger>()));
        // Built on first request. IStatusManager and ITrayService are not registered in this
        // method, and GetService yields null for any type the container lacks.
        services.AddSingleton<IApplicationAutoUpdateService>(provider =>
        {
            var currentApp = provider.GetService<CurrentApplication>();
            var logger = provider.GetService<Talritra.Interfaces.ILogger>();
            var statusManager = provider.GetService<IStatusManager>();
            var trayService = provider.GetService<ITrayService>();
            var updateCoordinator = provider.GetService<IUpdateCoordinator>();
            return new ApplicationAutoUpdateService(currentApp, logger, statusManager, trayService, updateCoordinator);
        });

        // Extension call that adds the remaining application registrations to the same collection.
        services.ConfigureServices();
    }

    #region Async tasks

    /// <summary>
    /// Инициализация приложения с фоновым приоритетом диспетчера.
    /// </summary>
    /// <returns>Задача.</returns>
    private Task InitAppTask(string[] args)
    {
        // Exceptions are caught inside the action so the dispatcher task completes normally; a
        // message box is shown only when no logger exists.
        Action action = () =>
        {
            try
            {
                InitializeApplication(args);
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Log(ex.ToString());
                }
                else
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        };

        // The DispatcherOperation's Task completes once the queued action has run on the UI
        // thread.
        return Dispatcher.BeginInvoke(action, DispatcherPriority.Background).Task;
    }

    /// <summary>
    /// Создание главного View с фоновым приоритетом диспетчера.
    /// </summary>
    /// <returns>Задача.</returns>
    private Task CreateMainViewTask()
    {
        Action action = () =>
        {
            // Deserialize always returns a model, falling back to a new configuration when the
            // file is missing or unreadable.
            var raw = Storage.Deserialize();
            Most.UI.Context.MainView = new MainView(
                new AppConfiguration
                {
                    Clients = raw?.Clients,
                    Options = raw?.Options,
                    MediaPlayer = raw?.MediaPlayer
                });
        };

        return Dispatcher.BeginInvoke(action, DispatcherPriority.Background).Task;
    }

    /// <summary>
    /// Отображение главного View.
    /// </summary>
    private void ShowMainView()
    {
        // Marshals to the UI thread, because the caller is the thread-pool continuation in
        // OnStartup.
        Dispatcher.Invoke(() =>
        {
            Most.UI.Context.MainView.Show();
        });
    }

    /// <summary>
    /// Гарантирует сохранение конфигурации при системном шатдауне (SessionEnding).
    /// </summary>
    private void OnSessionEnding(object sender, SessionEndingEventArgs e)
    {
        try
        {
            var closeStrategy = ServiceLocator.GetService<Most.Common.Services.WindowCloseStrategy.IWindowCloseStrategy>();
            // The strategy is asked as if the tray icon were on and the close button had not been
            // clicked.
            var action = closeStrategy.DetermineCloseAction(trayIconEnabled: true, closeButtonClicked: false);
            
            // Only an Exit answer saves the state; in every branch, including errors, the session
            // end is not cancelled.
            if (action == Most.Common.Services.WindowCloseStrategy.WindowCloseActionResult.Exit)
            {
                if (SingleInstanceManager.IsThisInstanceFirst())
                {
                    SaveApplicationState();
                }
                e.Cancel = false;
            }
            else
            {
                // При сворачивании в трей завершение сеанса не блокируем.
                e.Cancel = false; 
            }
        }
        catch (Exception ex)
        {
            _logger?.Log($"[SessionEnding] Ошибка: {ex.Message}");
            e.Cancel = false;
        }
    }

    /// <summary>
    /// Сохраняет текущее состояние приложения (конфигурацию)
    /// при закрытии приложения.
    /// </summary>
    private void SaveApplicationState()
    {
        // On logoff OnSessionEnding saves and OnExit follows: the state is saved once.
        if (_stateSaved)
        {
            return;
        }

        // Set before the try, so a save that throws is not retried on a later call.
        _stateSaved = true;

        try
        {
            // Without a main view or its window configuration nothing is written, but Uninitialize
            // still runs.
            if (Most.UI.Context.MainView?.WindowConfiguration != null)
            {
                var model = RawAppConfiguration.Create(Most.UI.Context.MainView.WindowConfiguration);
                
                if (model?.Options != null)
                {
                    // Exit time is stored as local time.
                    model.Options.LastExitTime = System.DateTime.Now;
                }
                
                Storage.Serialize(model!);
            }

            // Uninitialize runs only through this method, which OnExit and OnSessionEnding call
            // for the first instance, and only once.
            Uninitialize();
        }
        catch (Exception ex)
        {
            _logger?.Log($"Ошибка сохранения состояния: {ex.Message}");
        }
    }

    #endregion
}

/// <summary>
/// Вспомогательный класс для получения информации о сборке.
/// </summary>
public class AssemblyInfo : Talritra.Application.Model.AssemblyInfo
{
    /// <summary>
    /// Wraps the executing assembly, which is this application's own assembly.
    /// </summary>
    public static AssemblyInfo Create()
    {
        return new();
    }

    public AssemblyInfo() : base(Assembly.GetExecutingAssembly())
    {
    }
}
