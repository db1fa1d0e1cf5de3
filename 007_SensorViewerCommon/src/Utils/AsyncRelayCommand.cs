/*
 * ICommand wrapper around an asynchronous delegate with an optional predicate. A null predicate
 * means the command can always run.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SensorViewer.Common.Utils
{
    public class AsyncRelayCommand : ICommand
    {
        private readonly Predicate<object> _canExecute;
        private readonly Func<object, Task> _execute;

        public AsyncRelayCommand(Func<object, Task> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // Starts the task and returns without waiting, so the caller sees neither its
            // completion nor a fault; ExecuteAsync awaits the same delegate so exceptions reach
            // its caller.
            _execute(parameter);
        }

        public async Task ExecuteAsync(object parameter)
        {
            await _execute(parameter);
        }

        // UI freezes on closing applicaion so both events are not needed as command btn not on page anymore
        public event EventHandler CanExecuteChanged { add { } remove { } }
    }
}
