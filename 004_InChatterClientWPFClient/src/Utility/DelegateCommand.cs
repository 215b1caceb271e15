/*
 * Adapts delegates to WPF's ICommand so a control can be bound to code: Execute runs the stored
 * action, the generic version casting the binding's parameter to T first, and CanExecute asks the
 * optional predicate. With no predicate, CanExecute returns true.
 */
using System.Windows.Input;
using System;

namespace InChatter.Client.WPFClient.Utility {
    public class DelegateCommand<T> : ICommand {
        private Action<T> action;
        private Func<bool> canFunc;

        public DelegateCommand(Action<T> action, Func<bool> canFunc) {
            this.action = action;
            this.canFunc = canFunc;
        }
        public DelegateCommand(Action<T> action) {
            this.action = action;
        }


        public bool CanExecute(object parameter) {
            if (canFunc != null) {
                return canFunc();
            }
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter) {
            if (action != null) {
                // The cast throws if the parameter is not a T, and a null parameter throws when T
                // is a value type.
                action((T)parameter);
            }
        }
    }

    public class DelegateCommand : ICommand {
        private Action action;
        private Func<bool> canFunc;

        public DelegateCommand(Action action, Func<bool> canFunc) {
            this.action = action;
            this.canFunc = canFunc;
        }
        public DelegateCommand(Action action) {
            this.action = action;
        }


        /// <summary>
        /// The parameter is ignored; only the predicate, or its absence, decides the result.
        /// </summary>
        public bool CanExecute(object parameter) {
            if (canFunc != null) {
                return canFunc();
            }
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter) {
            if (action != null) {
                action();
            }
        }
    }
}
