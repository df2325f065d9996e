/*
 * Runs delegates as WPF commands: Execute calls the action, and CanExecute calls the optional
 * predicate, treating a missing predicate as always executable. CanExecuteChanged keeps no
 * handlers of its own but subscribes them to CommandManager.RequerySuggested. The generic form
 * gives both delegates the command parameter as a T.
 */
using System;
using System.Windows.Input;

namespace ModuleConfigurator.Common.MVVM
{
    /// <summary>
    /// Command that runs a delegate; WPF re-queries CanExecute through CommandManager.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            // A null action fails here, at construction, so Execute never has to check it.
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => canExecute == null || canExecute();

        public void Execute(object parameter) => execute();
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// A parameter that is not a T, null included, reaches the predicate as default(T); for
        /// RelayCommand&lt;int&gt; a string parameter gives 0.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter is T value ? value : default(T));

        public void Execute(object parameter) => execute(parameter is T value ? value : default(T));
    }
}
