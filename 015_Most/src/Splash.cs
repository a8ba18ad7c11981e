/*
 * Shows a splash window on its own background STA thread with its own dispatcher, so it stays
 * responsive while the main thread initializes. The constructor starts that thread; RunSplash runs
 * its message loop until the window closes, which shuts the dispatcher down and ends the thread.
 * Close marshals the close onto that dispatcher.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Talritra;
using Most.Engine.Services;
using Most.UI.Helpers.Holiday;
using Most.Views;

namespace Most;

/// <summary>
/// Контролирует показ окна сплеша.
/// </summary>
public class Splash
{
    private const int DefaultMinimumShowTimeMs = 3000;
    private SplashWindow _view;
    private Dispatcher _dispatcher;

    private static ISettingsService _settingsService => ServiceLocator.GetService<ISettingsService>();

    public static int SplashShowTime
    {
        get
        {
            // The holiday show time applies only when a holiday is on and the user's settings
            // allow holiday decorations; otherwise it is 3000 ms.
            if (HolidayHelper.IsHolidayNow && _settingsService.CurrentSettings.ShowHolidayDecorations)
            {
                return HolidayHelper.SplashShowTime;
            }

            return DefaultMinimumShowTimeMs;
        }
    }

    /// <summary>
    /// Минимальное время показа сплеша.
    /// </summary>
    public Task MinimumShowTimeTask => Task.Delay(SplashShowTime);

    public Splash()
    {
        // A background thread does not keep the process alive if the main thread exits first.
        var thread = new Thread(RunSplash) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    /// <summary>
    /// Показ сплеша в новом окне и запуск его диспетчера сообщений.
    /// </summary>
    private void RunSplash()
    {
        _dispatcher = Dispatcher.CurrentDispatcher;
        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(_dispatcher));
        _view = new SplashWindow();
        _view.AllowsTransparency = HolidayHelper.TransparentDefaultSplash;

        _view.Closed += (s, ev) =>
            _dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);

        _view.Show();

        Dispatcher.Run();
    }

    public async void Close()
    {
        // The window was created on the splash thread, so it must be closed through that thread's
        // dispatcher.
        await _dispatcher.BeginInvoke(_view.Close, DispatcherPriority.Background);
    }
}
