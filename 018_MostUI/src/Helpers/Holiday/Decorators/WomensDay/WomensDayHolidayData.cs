using System;
using System.Collections.Generic;
using System.Windows;
using Talritra.Interfaces;
using Most.UI.Helpers.Infrastructure;
using Most.UI.Interfaces;

namespace Most.UI.Helpers.Holiday.Decorators.WomensDay;

/// <summary>
/// 8 Марта: машина с флагом и ромашками в главном окне, свой сплеш.
/// </summary>
public class WomensDayHolidayData : HolidayData
{
    /// <summary>
    /// Each call creates a new decorator instance.
    /// </summary>
    public override Func<FrameworkElement> SplashDecoratorGenerator => () => new SplashDecorator();

    public override Func<FrameworkElement> MainDecoratorGenerator => () => new MainDecorator();

    public override Func<IReadOnlyList<HolidayButtonModel>> HolidayButtonsGenerator => () =>
    {
        // The cast assumes the view model from CreateViewModel implements
        // IWomensDayAnimationViewModel; otherwise the generator throws InvalidCastException.
        var viewModel = (IWomensDayAnimationViewModel)ViewModel;
        return new[]
        {
            new HolidayButtonModel(Talritra.Resources.Message("Holiday.Button.Animation"),
                new RelayCommand(() => viewModel.ExecuteToggleAnimation(viewModel.AnimationPanel))),
        };
    };

    protected override IDecoratorWithAnimationViewModel CreateViewModel() => new MainDecoratorViewModel();
}
