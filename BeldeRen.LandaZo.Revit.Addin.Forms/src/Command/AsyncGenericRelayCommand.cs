using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.Command
{
    /// <summary>
    /// ICommand over an asynchronous action taking a typed parameter; a parameter of another type
    /// is passed on as default(T).
    /// </summary>
    public class AsyncGenericRelayCommand<T> : ICommand
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public AsyncGenericRelayCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter is T value ? value : default) ?? true;

        public async void Execute(object parameter) => await _execute(parameter is T value ? value : default);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
