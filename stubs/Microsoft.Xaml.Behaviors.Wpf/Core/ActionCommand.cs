// Stand-in for Microsoft.Xaml.Behaviors.Core.ActionCommand (package Microsoft.Xaml.Behaviors.Wpf,
// not served here): an ICommand that runs an Action, always executable.
using System;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors.Core
{
    public sealed class ActionCommand : ICommand
    {
        private readonly Action _action;

        public ActionCommand(Action action)
        {
            _action = action;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _action?.Invoke();
        }
    }
}
