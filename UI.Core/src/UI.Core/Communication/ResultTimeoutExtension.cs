/*
 * Bounds how long a caller waits for a device task. An answer that does not arrive in time becomes
 * a logged failure or an empty Maybe. Each overload races the task against a delay through
 * Completes. That race does not stop the task itself; only the function overload hands the task a
 * token that ends with the wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using log4net;

namespace UI.Core.Communication
{
    public static class ResultTimeoutExtension
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ResultTimeoutExtension));

        /// <summary>
        /// When the task ends in time, its own result is returned unchanged, whether success or
        /// failure.
        /// </summary>
        public static async Task<Result> ExecuteWithTimeout(this Task<Result> task, int timeout, string message, CancellationToken cancellationToken) =>
            await Completes(task, timeout, cancellationToken) ? await task : Result.Fail(message, Log);

        public static async Task<Result<T>> ExecuteWithTimeout<T>(this Task<Result<T>> task, int timeout, string message, CancellationToken cancellationToken) =>
            await Completes(task, timeout, cancellationToken) ? await task : Result.Fail<T>(message, Log);

        /// <summary>
        /// A task that ends in time without a value fails with the same message as a timeout.
        /// </summary>
        public static async Task<Result<T>> ExecuteWithTimeout<T>(this Task<Maybe<T>> task, int timeout, string message, CancellationToken cancellationToken) =>
            await Completes(task, timeout, cancellationToken) ? (await task).ToResult(message, Log) : Result.Fail<T>(message, Log);

        // The function gets a token that is cancelled when the time is up, so that its read does not outlive it.
        public static async Task<Maybe<T>> ExecuteWithTimeout<T>(Func<CancellationToken, Task<Maybe<T>>> function, int timeout, string message, CancellationToken cancellationToken)
        {
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                // The linked token also ends after the timeout, so the function's read stops at
                // about the time the wait gives up.
                cts.CancelAfter(timeout);
                var task = function(cts.Token);
                try
                {
                    // The wait uses the caller's token. A caller cancellation, or a cancelled
                    // read, lands in the catch below and is treated like a timeout.
                    if (await Completes(task, timeout, cancellationToken))
                        return await task;
                }
                catch (OperationCanceledException)
                {
                    // Cancelled while waiting: no answer, as when the time is up (CaptureLogAsync reads until its own token ends).
                }

                cts.Cancel();
                Log.Warn(message);
                return default(Maybe<T>);
            }
        }

        private static async Task<bool> Completes(Task task, int timeout, CancellationToken cancellationToken)
        {
            var completed = await Task.WhenAny(task, Task.Delay(timeout, cancellationToken)).ConfigureAwait(false);
            // If the caller cancelled, the delay ends cancelled. This call then throws, so the
            // cancellation is not mistaken for a completed task.
            cancellationToken.ThrowIfCancellationRequested();
            return completed == task;
        }
    }
}
