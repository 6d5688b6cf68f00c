using System;
using System.Windows.Input;

namespace CCWirelessServerToolsBase.MVVM
{
    /// <summary>
    /// Command that hands Execute and CanExecute on to delegates; without canExecute it can always run.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> _Execute;
        readonly Predicate<object> _CanExecute;

        public event EventHandler CanExecuteChanged;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _CanExecute == null || _CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _Execute(parameter);
        }
    }
}
