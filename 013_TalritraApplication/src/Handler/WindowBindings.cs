/*
 * Keeps a list of command bindings attached to whichever window the main window currently hosts.
 * Setting Window detaches the list from the old window and attaches it to the new one, and a
 * WindowChanged subscription keeps it following replacements. Add, Remove and the Bindings setter
 * keep the list and the window in step, while Dispose unsubscribes and detaches.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Talritra.Application.Handler
{
    public class WindowBindings : IDisposable
    {
        protected CurrentApplication _currentApp => ServiceLocator.GetService<CurrentApplication>();

        private Window window;
        private List<CommandBinding> bindings = new List<CommandBinding>();

        public WindowBindings()
        {
            // Without a main window the instance starts unattached and never follows window
            // changes.
            if (_currentApp.MainWindow != null)
            {
                _currentApp.MainWindow.WindowChanged += OnWindowChanged;
                Window = _currentApp.MainWindow.Window;
            }
        }

        /// <summary>
        /// The list itself survives; only its attachment to the window ends.
        /// </summary>
        public virtual void Dispose()
        {
            if (_currentApp.MainWindow != null)
                _currentApp.MainWindow.WindowChanged -= OnWindowChanged;
            Window = null;
        }

        public void Add(CommandBinding binding)
        {
            bindings.Add(binding);
            window?.CommandBindings.Add(binding);
        }

        public void Remove(CommandBinding binding)
        {
            bindings.Remove(binding);
            window?.CommandBindings.Remove(binding);
        }

        public void Reset()
        {
            // The field is replaced before detaching, so the old bindings leave the window and the
            // list starts empty.
            var temp = bindings;
            bindings = new List<CommandBinding>();
            Detach(window, temp);
        }

        public Window Window
        {
            get => window;
            set
            {
                // Assigning the same window again is skipped, which avoids adding every binding a
                // second time.
                if (!ReferenceEquals(window, value))
                {
                    Unsubscribe(window);
                    window = value;
                    Subscribe(window);
                }
            }
        }

        private void Subscribe(Window window)
           => Attach(window, Bindings);

        private void Unsubscribe(Window window)
           => Detach(window, Bindings);

        public List<CommandBinding> Bindings
        {
            get => bindings;
            set
            {
                Detach(window, bindings);
                // Null is stored as an empty list, so later attach and detach calls need no null
                // check.
                bindings = value ?? new List<CommandBinding>();
                Attach(window, bindings);
            }
        }

        private void OnWindowChanged(object sender, Window e)
            => Window = e;

        private void Attach(Window window, List<CommandBinding> bindings)
            => window?.CommandBindings.AddRange(bindings ?? new List<CommandBinding>());
        private void Detach(Window window, List<CommandBinding> bindings)
            => bindings?.ForEach(binding => window?.CommandBindings.Remove(binding));
    }
}
