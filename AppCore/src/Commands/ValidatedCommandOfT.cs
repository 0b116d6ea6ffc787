using System;
using AppCore.Data.Entities;
using MvvmCross.Core.ViewModels;

namespace AppCore.Commands
{
    /// <summary>
    /// This command knows how to validate and if valid execute.  The true idea is that we are
    /// encapsulating the primary validation logic that any view model could hit all within a 
    /// command object.  Future iterations should use the generic validation messenger.  But
    /// this got us there pron tot and doesn't require the implementation.
    /// </summary>
    /// 
    public class ValidatedCommand<T> : IMvxCommand
    {
        private readonly Action<T> _execute;
        private readonly Func<CommandValidationResult> _validate;
        private readonly Action<UserMessagePayload> _onError;
        private readonly Func<bool> _canExecute;

        public ValidatedCommand(Action<T> execute,
                                Func<CommandValidationResult> validate,
                                Action<UserMessagePayload> onError,
                                Func<bool> canExecute = null)
        {
            _execute = execute;
            _validate = validate;
            _onError = onError;
             // Without a canExecute delegate, the command always reports that it can run.
             _canExecute = canExecute ?? (() => true);
        }
        public bool CanExecute(object parameter)
        {
            return _canExecute();
        }

        /// <summary>
        /// Execute does not consult CanExecute. Only the validation result decides whether the
        /// action runs.
        /// </summary>
        public void Execute(object parameter)
        {
            var validationResult = _validate();
            if(!validationResult.IsValid)
            {
                // An invalid result with no payload is dropped silently: nothing runs and no error
                // is reported.
                if(validationResult.ErrorPayload != null)
                    _onError(validationResult.ErrorPayload);
            }
            else
            {
                // The parameterless Execute passes null here, so T must accept null for that
                // overload.
                _execute((T)parameter);
            }
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Nothing in this class raises the event on its own; callers invoke this when their
        /// canExecute condition changes.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);            
        }

        public void Execute()
        {
            Execute(null);
        }

        public bool CanExecute()
        {
            return CanExecute(null);
        }
    }
}
