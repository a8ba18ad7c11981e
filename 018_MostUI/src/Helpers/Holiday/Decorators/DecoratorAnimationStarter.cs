using System;
using System.Windows;
using Talritra.Interfaces;

namespace Most.UI.Helpers.Holiday.Decorators
{
    /// <summary>
    /// Runs a main decorator's animations while its window is not minimized: starts them when the
    /// decorator is loaded into the window (the decoration service has set its DataContext by then)
    /// and when the window comes back from minimized, stops them when the window is minimized.
    /// Removing the decorator stops them through the decoration service (DisableAnimations).
    /// </summary>
    public class DecoratorAnimationStarter
    {
        private readonly FrameworkElement _decorator;
        private readonly Action _start;
        private Window _window;
        private bool _isStoppedByMinimize;

        public DecoratorAnimationStarter(FrameworkElement decorator, Action start)
        {
            _decorator = decorator;
            _start = start;

            decorator.Loaded += OnLoaded;
            decorator.Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _window = Window.GetWindow(_decorator);
            if (_window != null)
                _window.StateChanged += OnWindowStateChanged;

            if (_window?.WindowState == WindowState.Minimized)
                _isStoppedByMinimize = true;
            else
                _start();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_window != null)
                _window.StateChanged -= OnWindowStateChanged;

            _window = null;
        }

        private void OnWindowStateChanged(object sender, EventArgs e)
        {
            if (_window.WindowState == WindowState.Minimized)
            {
                _isStoppedByMinimize = true;
                (_decorator.DataContext as IDecoratorWithAnimationViewModel)?.StopAnimations();
            }
            else if (_isStoppedByMinimize)
            {
                _isStoppedByMinimize = false;
                _start();
            }
        }
    }
}
