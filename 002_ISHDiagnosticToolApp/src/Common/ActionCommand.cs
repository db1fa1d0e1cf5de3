/*
 * Wraps an action and an optional condition as an ICommand: CanExecute is true when no condition
 * was given and otherwise returns the condition's result, while Execute runs the action without
 * checking the condition.
 */
using System;
using System.Windows.Input;

namespace ISHDiagnosticTool.Common
{
    /// <summary>
    /// Command running an action when its condition allows.
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action execute;

        private readonly Func<bool> canExecute;

        public ActionCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute();
        }

        public void Execute(object parameter)
        {
            this.execute();
        }
    }
}
