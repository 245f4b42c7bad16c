/*
 * ICommand implementations backed by delegates; the untyped RelayCommand is the object-typed
 * generic one. Changes in availability are tied to WPF's CommandManager. Bound controls therefore
 * re-query CanExecute whenever a requery is suggested, as BaseViewModel does after each model
 * change.
 */
using System;
using System.Windows.Input;

namespace SailPlayPlugin.App.Wpf.Base
{
    /// <summary>
    /// Команда с делегатами выполнения и проверки
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
            : base(execute, canExecute)
        {
        }
    }

    /// <summary>
    /// Команда с типизированным параметром
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
        {
            // A null execute delegate is rejected at construction.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to CommandManager rather than stored here, so this command
            // holds no list of subscribers.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// Without a predicate the command is always enabled.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke((T)parameter) ?? true;

        public void Execute(object parameter) => _execute((T)parameter);
    }
}
