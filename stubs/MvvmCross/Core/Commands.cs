// Replacement for MvvmCross written for this project: commands.
using System;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    public interface IMvxCommand<T> : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute(T parameter);
        bool CanExecute(T parameter);
    }

    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Raised at once on the calling thread; MvvmCross's own command base can instead send the
        /// raise through the main-thread dispatcher.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute() => _canExecute == null || _canExecute();
        public bool CanExecute(object parameter) => CanExecute();

        /// <summary>Runs the action when CanExecute() allows it.</summary>
        public void Execute()
        {
            if (CanExecute()) _execute();
        }
        public void Execute(object parameter) => Execute();
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);
        public bool CanExecute(object parameter) => CanExecute(Convert(parameter));

        public void Execute(T parameter)
        {
            if (CanExecute(parameter)) _execute(parameter);
        }
        public void Execute(object parameter) => Execute(Convert(parameter));

        /// <summary>null becomes default(T); other values are cast, or converted for simple types (e.g. "3" to int).</summary>
        static T Convert(object parameter)
        {
            if (parameter == null) return default(T);
            if (parameter is T typed) return typed;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)System.Convert.ChangeType(parameter, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
