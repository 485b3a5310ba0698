using System;
using System.Windows.Input;

namespace PlannerLib.UI
{
    /// <summary>  
    /// Represents the DelegateCommand.  
    /// </summary>  
    public class DelegateCommand : ICommand
    {
        #region Private Members  
        /// <summary>  
        /// Condition of the command.  
        /// </summary>  
        private Predicate<object> canExecute;

        /// <summary>  
        /// Execution of the command.  
        /// </summary>  
        private Action<object> execute;
        #endregion

        #region Public Constructor and Destructor  
        /// <summary>  
        /// Initializes a new instance of the DelegateCommand class.  
        /// <param name="_canexecute">The Predicate to check whether the command can be executed or not.</param>  
        /// <param name="_execute">The action to be go while executing the command.</param>  
        /// </summary>  
        public DelegateCommand(Predicate<object> _canexecute, Action<object> _execute)
        {
            // A null predicate is allowed here. CanExecute then treats the command as always
            // available.
            this.canExecute = _canexecute;
            this.execute = _execute;
        }

        /// <summary>  
        /// Initializes a new instance of the DelegateCommand class.  
        /// </summary>  
        public DelegateCommand()
        {
        }
        #endregion

        #region Public Methods and Operators  
        /// <summary>  
        /// Indicates whether the command can be executed or not.  
        /// </summary>  
        /// <param name="parameter">The perameter</param>  
        /// <returns>Returns the result whether the command can be executed or not.</returns>  
        public bool CanExecute(object parameter)
        {
            // With no predicate the command can always run. Otherwise the predicate decides for
            // the given parameter.
            return this.canExecute == null || this.canExecute(parameter);
        }

        /// <summary>  
        /// An event handler for the CanExecuteChanged.  
        /// </summary>  
        public event EventHandler CanExecuteChanged;

        /// <summary>  
        /// Perform when command execution.  
        /// </summary>  
        /// <param name="parameter">The parameter.</param>  
        public void Execute(object parameter)
        {
            // The parameter reaches the action unchanged, whether or not CanExecute was checked
            // first.
            this.execute(parameter);
        }
        #endregion
    }
}
