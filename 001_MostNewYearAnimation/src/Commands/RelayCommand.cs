using System;
using System.Windows.Input;

namespace Most.NewYearAnimation.Commands
{
    /// <summary>
    /// Реализация ICommand для использования в MVVM паттерне
    /// </summary>
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Must be non-null, because Execute invokes it with no check.
        /// </summary>
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Конструктор RelayCommand
        /// </summary>
        /// <param name="execute">Метод для выполнения</param>
        /// <param name="canExecute">Метод проверки возможности выполнения</param>
        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Событие для изменения возможности выполнения команды
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // This forwards to CommandManager.RequerySuggested, so WPF re-queries CanExecute on
            // its own input and focus events. That event holds handlers weakly, so subscribers
            // must keep their own reference.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Проверка возможности выполнения команды
        /// </summary>
        public bool CanExecute(object parameter)
        {
            // A null predicate means the command can always execute.
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Выполнение команды
        /// </summary>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Asks WPF to query CanExecute again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
