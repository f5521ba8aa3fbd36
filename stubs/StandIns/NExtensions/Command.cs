// Replacement for the NExtensions library (not available): commands whose can-execute state is
// queried again when CommandManager.InvalidateRequerySuggested is called.
using System;
using System.Windows.Input;

namespace NExtensions.Input
{
    public static class CommandManager
    {
        public static event EventHandler RequerySuggested;

        public static void InvalidateRequerySuggested()
        {
            var handler = RequerySuggested;
            if (handler != null)
                handler(null, EventArgs.Empty);
        }
    }

    public class Command : ICommand
    {
        readonly Action execute;
        readonly Func<bool> canExecute;

        public Command(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }

    public class Command<T> : ICommand
    {
        readonly Action<T> execute;

        public Command(Action<T> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }
    }
}
