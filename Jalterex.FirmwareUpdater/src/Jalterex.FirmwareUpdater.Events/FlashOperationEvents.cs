using System;
using System.Threading.Tasks;

namespace Jalterex.FirmwareUpdater.Events
{
    public sealed class FlashOperationEvents
    {
        public event EventHandler<FlashOperationEventArgs> Notification;

        // Runs one stage of the flash operation and reports its start and its end (completed, failed or error).
        public async Task<bool> Execute<T>(FlashOperationState state, Func<T, Task<bool>> action, T arg)
        {
            RaiseStart(state);
            try
            {
                var result = await action(arg).ConfigureAwait(false);
                if (result)
                    RaiseCompleted(state);
                else
                    RaiseFailed(state);
                return result;
            }
            catch (Exception ex)
            {
                RaiseError(state, ex);
                return false;
            }
        }

        public void RaiseStarted() => RaiseStart(FlashOperationState.Started);

        public void RaiseFinished() => RaiseCompleted(FlashOperationState.Finished);

        public void RaiseStart(FlashOperationState state) => Raise(new FlashOperationStartEventArgs(state));

        public void RaiseCompleted(FlashOperationState state) => Raise(new FlashOperationCompletedEventArgs(state));

        public void RaiseFailed(FlashOperationState state) => Raise(new FlashOperationFailedEventArgs(state, null));

        public void RaiseError(FlashOperationState state, Exception error) => Raise(new FlashOperationFailedEventArgs(state, error));

        public void RaiseProgress(FlashOperationState state, int value, int maximum) => Raise(new FlashOperationProgressEventArgs(state, value, maximum));

        private void Raise(FlashOperationEventArgs args) => Notification?.Invoke(this, args);
    }
}
