using System;
using System.Collections.Generic;
using System.Windows;
using Talritra.Interfaces;
using Most.UI.Helpers.Infrastructure;
using Most.UI.Interfaces;

namespace Most.UI.Helpers.Holiday.Decorators.NewYear;

/// <summary>
/// Новый год: снег и гирлянда в главном окне, свой сплеш.
/// </summary>
public class NewYearHolidayData : HolidayData
{
    public override Func<FrameworkElement> SplashDecoratorGenerator => () => new SplashDecorator();

    /// <summary>
    /// The Christmas control is the New Year main decorator under its older name.
    /// </summary>
    public override Func<FrameworkElement> MainDecoratorGenerator => () => new Christmas.MainDecorator();

    public override Func<IReadOnlyList<HolidayButtonModel>> HolidayButtonsGenerator => () =>
    {
        var viewModel = (INewYearAnimationViewModel)ViewModel;
        return new[]
        {
            new HolidayButtonModel(Talritra.Resources.Message("Holiday.Button.Snow"),
                new RelayCommand(() => viewModel.ExecuteToggleSnow(viewModel.SnowPanel))),
            new HolidayButtonModel(Talritra.Resources.Message("Holiday.Button.Garland"),
                new RelayCommand(() => viewModel.ExecuteToggleGarland(viewModel.GarlandPanel))),
        };
    };

    /// <summary>
    /// The splash messages change at 1, 3, 5 and 7 seconds; the last one stays for a second.
    /// </summary>
    public override int SplashShowTime => 8000;

    protected override IDecoratorWithAnimationViewModel CreateViewModel() => new MainDecoratorViewModel();
}
