// Stand-in for MvvmCross 5's commands (MvxCommand, MvxAsyncCommand and their interfaces).
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>
    /// Runs a delegate when its optional condition allows it, with the parameterless forms passing
    /// null and the non-generic classes wrapping parameterless delegates into the generic ones. The
    /// async command counts its running executions with Interlocked, so by default it skips a
    /// second run until the first task ends, and it raises CanExecuteChanged as each run starts and
    /// ends.
    /// </summary>
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();

        void Execute();

        bool CanExecute();
    }

    public interface IMvxCommand<T> : IMvxCommand
    {
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        /// <summary>
        /// Runs the command if it can execute, and completes when the command's task does.
        /// </summary>
        Task ExecuteAsync(object parameter = null);
    }

    public class MvxCommand<T> : IMvxCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute((T)parameter);
        }

        public bool CanExecute()
        {
            return CanExecute(null);
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute((T)parameter);
        }

        public void Execute()
        {
            Execute(null);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MvxCommand : MvxCommand<object>
    {
        public MvxCommand(Action execute, Func<bool> canExecute = null)
            : base(_ => execute(), canExecute == null ? (Func<object, bool>)null : _ => canExecute())
        {
        }
    }

    /// <summary>
    /// Unless concurrent executions are allowed, the command cannot execute while a run is in
    /// progress.
    /// </summary>
    public class MvxAsyncCommand<T> : IMvxAsyncCommand, IMvxCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;
        private readonly bool _allowConcurrentExecutions;
        private int _runningExecutions;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
        {
            _execute = execute;
            _canExecute = canExecute;
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return (_allowConcurrentExecutions || Volatile.Read(ref _runningExecutions) == 0)
                && (_canExecute == null || _canExecute((T)parameter));
        }

        public bool CanExecute()
        {
            return CanExecute(null);
        }

        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }

        public void Execute()
        {
            Execute(null);
        }

        public async Task ExecuteAsync(object parameter = null)
        {
            if (!CanExecute(parameter))
                return;

            Interlocked.Increment(ref _runningExecutions);
            RaiseCanExecuteChanged();
            try
            {
                await _execute((T)parameter);
            }
            finally
            {
                Interlocked.Decrement(ref _runningExecutions);
                RaiseCanExecuteChanged();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommand<object>
    {
        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(_ => execute(), canExecute == null ? (Func<object, bool>)null : _ => canExecute(), allowConcurrentExecutions)
        {
        }
    }
}
