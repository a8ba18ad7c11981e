using System;
using System.Collections.Generic;
using System.Windows;
using Talritra.Interfaces;

namespace Most.UI.Helpers.Holiday
{
    /// <summary>
    /// What one holiday shows: the splash and main-window decorators, the view model the main
    /// decorator is bound to (one per holiday, made on first use, so every decorator of the holiday
    /// drives the same animation services) and the holiday's buttons for the main window.
    /// The dates are in HolidayHelper.
    /// </summary>
    public abstract class HolidayData
    {
        /// <summary>
        /// Без праздничных таймингов сплеш показывается столько же (мс).
        /// </summary>
        public const int DefaultSplashShowTime = 3000;

        private IDecoratorWithAnimationViewModel _viewModel;

        public abstract Func<FrameworkElement> SplashDecoratorGenerator { get; }

        public abstract Func<FrameworkElement> MainDecoratorGenerator { get; }

        public abstract Func<IReadOnlyList<HolidayButtonModel>> HolidayButtonsGenerator { get; }

        /// <summary>
        /// Minimum splash time in milliseconds while this holiday's splash is shown.
        /// </summary>
        public virtual int SplashShowTime => DefaultSplashShowTime;

        public IDecoratorWithAnimationViewModel ViewModel => _viewModel ??= CreateViewModel();

        protected abstract IDecoratorWithAnimationViewModel CreateViewModel();
    }
}
