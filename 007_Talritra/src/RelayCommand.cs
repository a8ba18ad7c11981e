/*
 * An ICommand that can always run and passes every Execute call, with its parameter, to Executed
 * subscribers. CanExecuteChanged is forwarded to CommandManager.RequerySuggested, so WPF requery
 * events reach listeners without this class raising them.
 */
using System;
using System.Windows.Input;

namespace Talritra
{
    public class RelayCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public event EventHandler<object> Executed;

        public void Execute(object parameter)
        {
            Executed?.Invoke(this, parameter);
        }
    }
}
