using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Jalterex.WPF.Base
{
    public sealed class AsyncCommand : ICommand
    {
        private readonly Func<CancellationToken, Task> _execute;
        private CancellationTokenSource _running;

        public AsyncCommand(Func<CancellationToken, Task> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _running == null;

        public async void Execute(object parameter) => await ExecuteAsync();

        public async Task ExecuteAsync()
        {
            if (_running != null)
                return;

            _running = new CancellationTokenSource();
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            try
            {
                await _execute(_running.Token);
            }
            finally
            {
                _running = null;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
