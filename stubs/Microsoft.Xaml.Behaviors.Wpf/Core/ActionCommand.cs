// Stand-in for Microsoft.Xaml.Behaviors.Core.ActionCommand (package Microsoft.Xaml.Behaviors.Wpf,
// not served here): an ICommand that runs an Action, always executable.
using System;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors.Core
{
    public sealed class ActionCommand : ICommand
    {
        private readonly Action _action;
        private readonly Action<object> _objectAction;

        public ActionCommand(Action action)
        {
            _action = action;
        }

        public ActionCommand(Action<object> objectAction)
        {
            _objectAction = objectAction;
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
            if (_objectAction != null)
                _objectAction(parameter);
            else
                _action?.Invoke();
        }
    }
}
