using System;
using System.Windows.Input;

namespace Eltador
{
    /// <summary>
    /// Class RelayCommand.
    /// Implements the <see cref="ICommand" />
    /// </summary>
    /// <seealso cref="ICommand" />
    public sealed class RelayCommand : ICommand
    {
        #region Fields

        /// <summary>
        /// The execute
        /// </summary>
        private readonly Action<object?> execute;

        /// <summary>
        /// The can execute
        /// </summary>
        private readonly Func<object?, bool>? canExecute;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand" /> class.
        /// </summary>
        /// <param name="execute">The execute.</param>
        /// <param name="canExecute">The can execute.</param>
        public RelayCommand(Action<object?> execute, Func<object?, bool>? canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Occurs when changes occur that affect whether the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Every instance adds to one static event, so invalidating notifies the listeners of
            // all RelayCommands. A listener is held strongly until it is removed. WPF's own
            // requery (after input, and CommandManager.InvalidateRequerySuggested) reaches them too.
            add { RequerySuggested += value; CommandManager.RequerySuggested += value; }
            remove { RequerySuggested -= value; CommandManager.RequerySuggested -= value; }
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to <see langword="null" />.</param>
        /// <returns><see langword="true" /> if this command can be executed; otherwise, <see langword="false" />.</returns>
        public bool CanExecute(object? parameter)
        {
            // With no predicate, the command can always execute.
            return canExecute?.Invoke(parameter) ?? true;
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to <see langword="null" />.</param>
        public void Execute(object? parameter)
        {
            execute(parameter);
        }

        #endregion

        #region Static Methods

        #region Public Methods

        /// <summary>
        /// Invalidates the requery suggested, however it uses a dispatcher to execute on the UI thread.
        /// </summary>
        /// <param name="dispatch">The dispatch.</param>
        /// <param name="context">The context.</param>
        public static void InvalidateRequerySuggested(Action<Action> dispatch, object? context = null)
        {
            // The event is read inside the dispatched action, so the listeners present when it
            // runs are called, not those present at this call. context becomes the sender.
            dispatch(() => RequerySuggested?.Invoke(context, EventArgs.Empty));
        }

        #endregion

        /// <summary>
        /// Occurs when changes occur that affect whether the command should execute.
        /// </summary>
        private static event EventHandler RequerySuggested;

        #endregion
    }
}
