/*
 * Wraps two assignable delegates as a WPF command; bound controls re-query CanExecute whenever
 * CommandManager.RequerySuggested fires.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace ValtaDex
{
    public class SimpleCommand : ICommand
    {

        public Predicate<object> CanExecuteDelegate { get; set; }
        public Action<object> ExecuteDelegate { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanExecute(object parameter)
        {

            if (CanExecuteDelegate != null)
                return CanExecuteDelegate(parameter);
            // With no predicate set, the command is always available.
            return true;
        }

        /// <summary>
        /// Handlers go to the global RequerySuggested event, so this class never raises the event
        /// itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add {CommandManager.RequerySuggested += value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove {CommandManager.RequerySuggested -= value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute(object parameter)
        {

            // With no action set, executing does nothing.
            if (ExecuteDelegate != null)
                ExecuteDelegate(parameter);
        }
    }
}
