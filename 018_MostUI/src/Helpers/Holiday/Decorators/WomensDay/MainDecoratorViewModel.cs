/*
 * Runs a holiday animation through a locator-resolved service on a panel the view supplies to its
 * start command. Two notifying flags, writable only here, record what is running. Start and toggle
 * raise or lower the animation flag before awaiting the service, so other handlers see the
 * intended state at once. StopAnimations lowers it only after stopping, and the size-change
 * handlers invalidate the passed panel only while the matching flag is set. Exceptions in start,
 * toggle and redraw are logged, and in start and toggle they clear the animation flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talritra;
using Talritra.Interfaces;
using Most.UI.Helpers.Infrastructure;
using Most.UI.Helpers.Infrastructure.MVVM;
using Most.UI.Interfaces;
using Most.WomensDayAnimation.Services;
using Application = System.Windows.Application;

namespace Most.UI.Helpers.Holiday.Decorators.WomensDay;

public class MainDecoratorViewModel : ViewModelBase, IDecoratorWithAnimationViewModel, IWomensDayAnimationViewModel
{
    private bool _isAnimationRunning;
    private bool _isRibbonRunning;

    /// <summary>
    /// Resolved once per view model instance and used by start, toggle and stop.
    /// </summary>
    private readonly IAnimationService _animationService =
        ServiceLocator.GetService<IAnimationService>();

    public bool IsAnimationRunning
    {
        get => _isAnimationRunning;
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

        // Kept so that the panel the animation was started on stays readable from outside.
        AnimationPanel = panel;

        try
        {
            IsAnimationRunning = true;
            await _animationService.StartAsync(panel);
        }
        catch (Exception ex)
        {
            // Logging keeps the exception inside this async void handler, and the flag reset lets
            // the next toggle start again.
            Logger.Log($"[February23] Ошибка запуска анимации: {ex}");
            IsAnimationRunning = false;
        }
    }

    public async void ExecuteToggleAnimation(Panel animationHostPanel)
    {
        try
        {
            // Example: when running is true, the flag becomes false and StopAsync runs; when it is
            // false, the flag becomes true and StartAsync runs on animationHostPanel.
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
        if (obj is not Panel animationPanel || !IsAnimationRunning)
        {
            return;
        }

        try
        {
            // InvokeAsync queues the redraw on the UI dispatcher, so the call works from any
            // thread.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                animationPanel.InvalidateVisual();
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
        // Skips unless the parameter is a Panel and IsRibbonRunning is true.
        if (obj is not Panel ribbonPanel || !IsRibbonRunning)
        {
            return;
        }

        try
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ribbonPanel.InvalidateVisual();
            });
        }
        catch (Exception ex)
        {
            Logger.Log($"[February23] Ошибка обновления ленты при изменении размера: {ex}");
        }
    }

}
