/*
 * Implements ICommand by wrapping a parameterless action and an optional predicate in MvvmLight
 * weak delegates, so the command keeps their targets alive only when keepTargetAlive is true. The
 * command parameter is ignored throughout, and bound controls requery CanExecute only when the
 * owner calls RaiseCanExecuteChanged.
 */
using GalaSoft.MvvmLight.Helpers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : ICommand
    {

        private readonly WeakAction _execute;
        private readonly WeakFunc<bool> _canExecute;

        public RelayCommand(Action execute, bool keepTargetAlive = false)
            : this(execute, null, keepTargetAlive)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute, bool keepTargetAlive = false)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = new WeakAction(execute, keepTargetAlive);
            if (canExecute != null)
            {
                _canExecute = new WeakFunc<bool>(canExecute, keepTargetAlive);
            }
        }

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled; if the predicate's non-static
            // target has been collected, it reports false without calling it.
            return _canExecute == null || ((_canExecute.IsStatic || _canExecute.IsAlive)
                    && _canExecute.Execute());
        }

        public virtual void Execute(object parameter)
        {
            // CanExecute is rechecked here, so a direct Execute call on a disabled command does
            // nothing.
            if (CanExecute(parameter)
                && _execute != null
                && (_execute.IsStatic || _execute.IsAlive))
                _execute.Execute();
        }
    }
}
