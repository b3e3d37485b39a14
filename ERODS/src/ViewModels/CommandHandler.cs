/*
 * ICommand that runs a fixed Action. The parameter is ignored, and whether it can run is decided
 * once, at construction.
 */
using System;
using System.Windows.Input;

namespace ERODS.ViewModels
{
    public class CommandHandler : ICommand
    {
        private Action _action;
        private bool _canExecute;
        public CommandHandler(Action action, bool canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // The value given to the constructor is returned on every call; nothing here changes
            // it afterwards.
            return _canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            _action();
        }
    }
}
