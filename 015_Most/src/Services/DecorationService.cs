/*
 * Attaches holiday decorations to windows that expose a decorator panel, and removes them again.
 * Decorate records each panel it is given. If the holiday decorations setting is on and a holiday
 * is active, it then builds a decoration on the panel's dispatcher, chosen by the panel's
 * DecorationType. RemoveDecoration stops the animations of the current decorations and clears the
 * panel. SetDecorationsState replays either path over all recorded panels, so toggling the setting
 * also reaches windows that were opened earlier.
 */
using Talritra;
using Talritra.Interfaces;
using Most.Engine.Services;
using Most.UI.Helpers.Holiday;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Most.Services
{
    public class DecorationService : IDecorationService
    {
        private ISettingsService _settingsService => ServiceLocator.GetService<ISettingsService>();

        /// <summary>
        /// Holds every panel passed to Decorate, even when nothing was added to it, so
        /// SetDecorationsState can reach it later; the HashSet keeps each panel once.
        /// </summary>
        private HashSet<IHasDecoratorPanel> panelsToDecorate = new HashSet<IHasDecoratorPanel>();

        /// <summary>
        /// Read on each access, so it reflects the holiday HolidayHelper reports at that moment;
        /// null means no holiday.
        /// </summary>
        public HolidayData holidayData => HolidayHelper.ActualHoliday;

        public void Decorate(IHasDecoratorPanel panel)
        {
            // Add panel to list of panels to decorate even if panel won't be decorated yet
            if (!panelsToDecorate.Contains(panel))
                panelsToDecorate.Add(panel);


            if (!_settingsService.CurrentSettings.ShowHolidayDecorations)
                return;

            // Registration happens before these checks, so a panel opened while decorations are
            // off is still decorated when SetDecorationsState(true) runs later.
            if (panel == null || holidayData == null)
                return;

            // If this panel was already closed, just return
            if (panel.Dispatcher.HasShutdownFinished)
                return;

            SetDecorator(panel);
        }

        private bool SetDecorator(IHasDecoratorPanel panel)
        {
            // Returns true only when a non-null decoration was produced; other panel types, or a
            // holiday without a generator for this kind, give false.
            switch (panel.DecorationType)
            {
                case DecorationType.SplashScreen:
                    return panel.Dispatcher.Invoke(() => AddSplashDecoration(panel, holidayData.SplashDecoratorGenerator?.Invoke()));
                case DecorationType.MainWindow:
                    return panel.Dispatcher.Invoke(() =>
                    {
                        // Only the main-window decoration is bound to the holiday's view model;
                        // the splash decoration gets no DataContext here.
                        var decoration = holidayData.MainDecoratorGenerator?.Invoke();
                        if (decoration != null)
                            decoration.DataContext = holidayData.ViewModel;
                        return AddMainDecoration(panel, decoration);
                    });
                default:
                    return false;
            }

        }

        public void RemoveDecoration(IHasDecoratorPanel panel)
        {
            if (panel == null || holidayData == null)
                return;

            // If this panel was already closed, just return
            if (panel.Dispatcher.HasShutdownFinished)
                return;

            panel.Dispatcher.Invoke(() => RemoveDecorationFromPanel(panel));
        }

        public void SetDecorationsState(bool enabledState)
        {
            foreach (var panel in panelsToDecorate)
            {
                if (enabledState)
                    Decorate(panel);
                else
                    RemoveDecoration(panel);

            }
        }

        public bool AddMainDecoration(IHasDecoratorPanel panel, FrameworkElement mainDecoration)
        {
            if (mainDecoration == null)
                return false;

            UIElement decorationElement = mainDecoration as UIElement;
            if (decorationElement != null)
                panel.DecoratorPanel.Children.Add(decorationElement);

            return true;
        }

        public bool AddSplashDecoration(IHasDecoratorPanel panel, FrameworkElement splashDecoration)
        {
            if (splashDecoration == null)
                return false;


            UIElement decorationElement = splashDecoration as UIElement;
            if (decorationElement != null)
            {
                panel.DecoratorPanel.Children.Add(decorationElement);
                // Only a splash decoration hides the default splash content, so the decoration is
                // shown in its place.
                panel.HideDefaultSplash();
            }

            return true;
        }

        public bool RemoveDecorationFromPanel(IHasDecoratorPanel panel)
        {
            // Animations are stopped before Clear, while the children can still be reached through
            // the panel.
            DisableAnimations(panel.DecoratorPanel);
            panel.DecoratorPanel.Children.Clear();
            return true;
        }

        public async void DisableAnimations(Panel panel)
        {
            if (panel == null)
                return;

            foreach (var child in panel.Children.OfType<FrameworkElement>())
            {
                // Children whose DataContext is not an IDecoratorWithAnimationViewModel are
                // skipped.
                var viewModel = child?.DataContext as IDecoratorWithAnimationViewModel;
                if (viewModel != null)
                    viewModel.StopAnimations();
            }
        }
    }
}
