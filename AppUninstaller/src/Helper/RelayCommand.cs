/*
 * Two ICommand classes wrap delegates so bound UI actions can call view-model code. The generic
 * one can also take a predicate that decides whether the command is enabled, while the plain one
 * is always enabled. Each call into a delegate is wrapped in try/catch, and any exception goes to
 * App.UpdateMessageFromException with a label naming the method, so errors do not reach the
 * caller. An enum of product identifiers is declared alongside.
 */
using System;
using System.Windows.Input;

namespace AppUninstaller.Helper
{
    public class RelayCommand<T> : ICommand
    {
        private Action<T> TargetExecuteMethod;
        private Predicate<T> TargetCanExecuteMethod;

        /// <summary>
        /// The empty handler keeps the event non-null, so RaiseCanExecuteChanged can invoke it
        /// without a null check.
        /// </summary>
        public event EventHandler CanExecuteChanged = delegate { };

        public RelayCommand(Action<T> executeMethod)
        {
            TargetExecuteMethod = executeMethod;
        }

        public RelayCommand(Action<T> executeMethod, Predicate<T> canExecuteMethod)
        {
            TargetExecuteMethod = executeMethod;
            TargetCanExecuteMethod = canExecuteMethod;
        }

        public void RaiseCanExecuteChanged()
        {
            try
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "RelayCommand<T> => RaiseCanExecuteChanged");
            }
        }

        public bool CanExecute(object parameter)
        {
            try
            {
                // A parameter that is not a T, including null, skips the predicate and returns
                // true. For example, with T as int, a string "5" makes the command enabled.
                if (parameter is T)
                {
                    return TargetCanExecuteMethod == null || TargetCanExecuteMethod((T)parameter);
                }

                return true;
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "RelayCommand<T> => CanExecute");
                // A predicate that throws leaves the command disabled.
                return false;
            }
        }

        public void Execute(object parameter)
        {
            try
            {
                if (TargetExecuteMethod != null)
                    TargetExecuteMethod((T)parameter);
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "RelayCommand<T> => Execute");
            }
        }
    }

    public class RelayCommand : ICommand
    {
        private Action TargetExecuteMethod;

        /// <summary>
        /// The empty handler keeps the event non-null, as in RelayCommand&lt;T&gt;.
        /// </summary>
        public event EventHandler CanExecuteChanged = delegate { };

        public RelayCommand(Action executeMethod)
        {
            TargetExecuteMethod = executeMethod;
        }

        public bool CanExecute(object parameter)
        {
            // Always enabled, so CanExecuteChanged has no reason to be raised here.
            return true;
        }

        public void Execute(object parameter)
        {
            try
            {
                if (TargetExecuteMethod != null)
                    TargetExecuteMethod();
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex, "RelayCommand => Execute");
            }
        }
    }

    /// <summary>
    /// With no explicit values, the members are numbered from 0 in declaration order.
    /// </summary>
    public enum Products
    {
        EllaLio,
        talneniaPrivacyGuardian,
        VelrarenAntiTrack,
        MIDALINAntiTrack,
        EvviriaPrivacyProtector,
    }
}
