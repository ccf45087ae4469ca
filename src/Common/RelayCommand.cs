/*
 * An ICommand that always reports it can execute and passes the parameter to the delegate.
 * CanExecuteChanged is never raised by this class.
 */
using System;
using System.Windows.Input;

namespace Ixviro.Common
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _Execute;

        public RelayCommand(Action<object> p_Execute)
        {
            _Execute = p_Execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _Execute(parameter);
        }
    }
}
