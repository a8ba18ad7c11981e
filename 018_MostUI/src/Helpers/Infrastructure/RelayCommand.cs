using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Most.UI.Helpers.Infrastructure
{
    /// <summary>
    /// Command over a parameterless action; canExecute is asked again whenever WPF requery runs.
    /// </summary>
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// The handlers below are never held here: CanExecuteChanged forwards to
        /// CommandManager.RequerySuggested, which keeps only weak references, so a subscriber must
        /// keep its own handler alive.
        /// </summary>
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            // With no canExecute the command is always executable.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>
    /// Command whose parameter is cast to T; a null parameter passes default(T).
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(Cast(parameter));
        }

        public void Execute(object parameter)
        {
            _execute(Cast(parameter));
        }

        /// <summary>
        /// A non-null parameter of another type throws InvalidCastException, from CanExecute as
        /// well as from Execute.
        /// </summary>
        private static T Cast(object parameter)
        {
            return parameter == null ? default(T) : (T)parameter;
        }
    }

    /// <summary>
    /// Command over an async action. It reports itself not executable while the action runs, so a
    /// second click does not start it again; canExecute is asked again whenever WPF requery runs.
    /// </summary>
    public class RelayCommandAsync : ICommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;
        private bool _isExecuting;

        public RelayCommandAsync(Func<Task> execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            return !_isExecuting && (_canExecute == null || _canExecute());
        }

        /// <summary>
        /// async void: nothing awaits this, so an exception from the action goes to the
        /// dispatcher's unhandled-exception handling rather than to the caller.
        /// </summary>
        public async void Execute(object parameter)
        {
            await ExecuteAsync();
        }

        public async Task ExecuteAsync()
        {
            // ExecuteAsync called directly is also guarded, so a second call while the first runs
            // returns at once.
            if (!CanExecute(null))
            {
                return;
            }

            _isExecuting = true;
            // Requery now so bound buttons disable straight away instead of at the next input
            // event.
            RaiseCanExecuteChanged();
            try
            {
                await _execute();
            }
            finally
            {
                // In finally so an action that throws still leaves the command executable again.
                _isExecuting = false;
                RaiseCanExecuteChanged();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
