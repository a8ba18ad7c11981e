/*
 * Runs the New Year snow and garland animations, each through a service fetched from the service
 * locator, on panels the view hands in. Start commands record the panel and set a running flag
 * before awaiting the service, while toggles flip the flag first and then stop or start.
 * Size-change commands redraw a panel only while its animation is flagged as running, and
 * StopAnimations stops whichever animations are flagged. Failures in start, toggle and redraw are
 * logged, and failures in start and toggle clear the matching flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talritra;
using Talritra.Interfaces;
using Most.NewYearAnimation.Services;
using Most.UI.Helpers.Infrastructure;
using Most.UI.Helpers.Infrastructure.MVVM;
using Most.UI.Interfaces;
using Application = System.Windows.Application;

namespace Most.UI.Helpers.Holiday.Decorators.NewYear;

public class MainDecoratorViewModel : ViewModelBase, IDecoratorWithAnimationViewModel, INewYearAnimationViewModel
{
    /// <summary>
    /// Set to true before a start is awaited, so size-change redraws apply during startup; reset to
    /// false on failure or stop.
    /// </summary>
    public bool IsSnowRunning;
    public bool IsGarlandRunning;
    /// <summary>
    /// Each read builds a new command; if the parameter is not a Panel, the handler returns at
    /// once.
    /// </summary>
    public ICommand SnowStartCommand => new RelayCommand<object>(OnSnowStart);
    public ICommand GarlandStartCommand => new RelayCommand<object>(OnGarlandStart);

    public Panel SnowPanel { get; set; }
    public Panel GarlandPanel { get; set; }
    
    /// <summary>
    /// Resolved once when the view model is constructed; both services are shared by every method
    /// below.
    /// </summary>
    private ISnowAnimationService _snowService =
        ServiceLocator.GetService<ISnowAnimationService>();
    
    private IGarlandService _garlandService =
        ServiceLocator.GetService<IGarlandService>();
    
    private async void OnSnowStart(object obj)
    {
        if (obj is not Panel panel)
        {
            return;
        }

        SnowPanel = panel;

        try
        {
            // The flag is raised before awaiting, so a size change or toggle during start already
            // treats snow as running.
            IsSnowRunning = true;
            await _snowService.StartAsync(panel);
        }
        catch (Exception ex)
        {
            // A throwing start is logged with the full exception and the flag is dropped, so a
            // later toggle starts again instead of stopping.
            Logger.Log($"[Snow] Ошибка запуска анимации: {ex}");
            IsSnowRunning = false;
        }
    }

    private async void OnGarlandStart(object obj)
    {
        if (obj is not Panel panel)
        {
            return;
        }

        GarlandPanel = panel;

        try
        {
            IsGarlandRunning = true;
            await _garlandService.StartAsync(panel);
        }
        catch (Exception ex)
        {
            Logger.Log($"[Garland] Ошибка запуска гирлянды: {ex}");
            IsGarlandRunning = false;
        }
    }


    /// <summary>
    /// Stops each running animation in turn, snow first; each flag is cleared only after its
    /// StopAsync completes.
    /// </summary>
    public async void StopAnimations()
    {
        if (IsSnowRunning)
        {
            await _snowService.StopAsync();
            IsSnowRunning = false;
        }

        if (IsGarlandRunning)
        {
            await _garlandService.StopAsync();
            IsGarlandRunning = false;
        }
    }

    public async void ExecuteToggleSnow(Panel snowHostPanel)
    {
        try
        {
            // Example: with snow running, the first call clears the flag and stops; a second call
            // sees false and starts on snowHostPanel.
            if (IsSnowRunning)
            {
                IsSnowRunning = false;
                await _snowService.StopAsync();
            }
            else
            {
                IsSnowRunning = true;
                await _snowService.StartAsync(snowHostPanel);
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"[Snow] Ошибка переключения анимации: {ex}");
            IsSnowRunning = false;
        }
    }

    public async void ExecuteToggleGarland(Panel garlandHostPanel)
    {
        try
        {
            if (IsGarlandRunning)
            {
                IsGarlandRunning = false;
                await _garlandService.StopAsync();
            }
            else
            {
                IsGarlandRunning = true;
                await _garlandService.StartAsync(garlandHostPanel);
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"[Garland] Ошибка переключения гирлянды: {ex}");
            IsGarlandRunning = false;
        }
    }

    public ICommand OnSnowSizeChangedCommand => new RelayCommand<object>(OnSnowSizeChanged);

    /// <summary>
    /// Marks the panel for re-render on the UI thread only while snow runs; it redraws the panel
    /// passed as the parameter, not SnowPanel.
    /// </summary>
    private async void OnSnowSizeChanged(object obj)
    {
        if (obj is not Panel snowPanel)
        {
            return;
        }

        if (IsSnowRunning)
        {
            try
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    snowPanel.InvalidateVisual();
                });
            }
            catch (Exception ex)
            {
                Logger.Log($"[SnowPanel] Ошибка обновления при изменении размера: {ex}");
            }
        }
    }

    public ICommand OnGarlandSizeChangedCommand => new RelayCommand<object>(OnGarlandSizeChanged);

    private async void OnGarlandSizeChanged(object obj)
    {
        if (obj is not Panel garlandPanel)
            return;
        // The garland is redrawn only when the resolved service is the registered
        // WireBasedGarlandService. Any other implementation skips the redraw.
        if (IsGarlandRunning && _garlandService is Most.NewYearAnimation.Services.Animation.WireBasedGarlandService)
        {
            try
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    garlandPanel.InvalidateVisual();
                });
            }
            catch (Exception ex)
            {
                Logger.Log($"[Garland] Ошибка обновления при изменении размера: {ex}");
            }
        }
    }

}
