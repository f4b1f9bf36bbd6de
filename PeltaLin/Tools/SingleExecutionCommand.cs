/*
 * Command that wraps an async task so that repeated executions run it only once at a time. Execute
 * returns early while an earlier run is still being awaited. The flag clears in finally, so it is
 * reset even when the task throws.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PeltaLin.Tools
{
    /// <summary>
    /// Runs its task, and ignores a new execution while the previous one still runs.
    /// </summary>
    public class SingleExecutionCommand : ICommand
    {
        private readonly Func<object, Task> _func;
        private bool _isRunning;

        private SingleExecutionCommand(Func<object, Task> func)
        {
            _func = func;
        }

        public event EventHandler CanExecuteChanged;

        public static SingleExecutionCommand FromFunc(Func<Task> func) => new SingleExecutionCommand(_ => func());

        public static SingleExecutionCommand FromFunc<T>(Func<T, Task> func) => new SingleExecutionCommand(parameter => func((T)parameter));

        /// <summary>
        /// Always true, and CanExecuteChanged is never raised, so bound controls stay enabled
        /// during a run; repeats are dropped in Execute instead.
        /// </summary>
        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter)
        {
            if (_isRunning)
                return;

            _isRunning = true;
            try
            {
                await _func(parameter);
            }
            finally
            {
                _isRunning = false;
            }
        }
    }
}
