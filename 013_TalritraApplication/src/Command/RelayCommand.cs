/*
 * ICommand that forwards Execute and CanExecute to delegates given at construction, so a view
 * model can expose actions without a dedicated command class.
 */
using System;
using System.Windows.Input;

namespace Talritra.Application.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Re-query is driven by WPF's CommandManager.RequerySuggested, so CanExecute is asked
        /// again whenever WPF suggests a refresh.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always executable.
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
