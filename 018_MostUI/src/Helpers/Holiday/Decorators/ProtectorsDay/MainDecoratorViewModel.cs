/*
 * Drives a holiday animation through a service fetched from the service locator, on a panel the
 * view passes to its commands. Running state lives in two notifying properties with private
 * setters; the start command stores the panel and raises the flag before awaiting the service.
 * Toggle and stop read that flag to choose between StartAsync and StopAsync, and size-change
 * commands redraw a panel only while its flag is true. Errors are logged, and in start and toggle
 * they reset the animation flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talritra;
using Talritra.Interfaces;
using Most.VictoryDayAnimation.Services;
using Most.UI.Helpers.Infrastructure;
using Most.UI.Helpers.Infrastructure.MVVM;
using Most.UI.Interfaces;
using Application = System.Windows.Application;

namespace Most.UI.Helpers.Holiday.Decorators.ProtectorsDay;

public class MainDecoratorViewModel : ViewModelBase, IDecoratorWithAnimationViewModel, IDefendersDayAnimationViewModel
{
    private bool _isAnimationRunning;
    private bool _isRibbonRunning;

    private readonly IAnimationService _animationService =
        ServiceLocator.GetService<IAnimationService>();

    public bool IsAnimationRunning
    {
        get => _isAnimationRunning;
        // SetAndNotify lets bindings and triggers observe the change; the setters are private, so
        // only this class changes the state.
        private set => SetAndNotify(ref _isAnimationRunning, value);
    }

    public bool IsRibbonRunning
    {
        get => _isRibbonRunning;
        private set => SetAndNotify(ref _isRibbonRunning, value);
    }

    public Panel AnimationPanel { get; private set; }
    public Panel RibbonPanel { get; private set; }

    public ICommand AnimationStartCommand => new RelayCommand<object>(OnAnimationStart);

    private async void OnAnimationStart(object obj)
    {
        if (obj is not Panel panel)
        {
            return;
        }

        AnimationPanel = panel;

        try
        {
            // Raised before the await so size changes during startup already trigger redraws; a
            // failing start lowers it again.
            IsAnimationRunning = true;
            await _animationService.StartAsync(panel);
        }
        catch (Exception ex)
        {
            Logger.Log($"[February23] Ошибка запуска анимации: {ex}");
            IsAnimationRunning = false;
        }
    }

    public async void ExecuteToggleAnimation(Panel animationHostPanel)
    {
        try
        {
            // The flag flips before the service call, so it holds the requested state even while
            // the await is pending.
            if (IsAnimationRunning)
            {
                IsAnimationRunning = false;
                await _animationService.StopAsync();
            }
            else
            {
                IsAnimationRunning = true;
                await _animationService.StartAsync(animationHostPanel);
            }
        }
        catch (Exception ex)
        {
            Logger.Log($"[February23] Ошибка переключения анимации: {ex}");
            IsAnimationRunning = false;
        }
    }

    /// <summary>
    /// Unlike the toggle, this clears the flag only after StopAsync finishes.
    /// </summary>
    public async void StopAnimations()
    {
        if (IsAnimationRunning)
        {
            await _animationService.StopAsync();
            IsAnimationRunning = false;
        }
    }

    public ICommand OnAnimationSizeChangedCommand => new RelayCommand<object>(OnAnimationSizeChanged);

    private async void OnAnimationSizeChanged(object obj)
    {
        // There is nothing to redraw when the parameter is not a Panel or the animation is
        // stopped.
        if (obj is not Panel panel || !IsAnimationRunning)
        {
            return;
        }

        try
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                panel.InvalidateVisual();
            });
        }
        catch (Exception ex)
        {
            Logger.Log($"[February23] Ошибка обновления анимации при изменении размера: {ex}");
        }
    }

    public ICommand OnRibbonSizeChangedCommand => new RelayCommand<object>(OnRibbonSizeChanged);

    private async void OnRibbonSizeChanged(object obj)
    {
        // Requires IsRibbonRunning, which only this class can set.
        if (obj is not Panel panel || !IsRibbonRunning)
        {
            return;
        }

        try
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                panel.InvalidateVisual();
            });
        }
        catch (Exception ex)
        {
            Logger.Log($"[February23] Ошибка обновления ленты при изменении размера: {ex}");
        }
    }

}
