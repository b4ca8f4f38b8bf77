// Stand-in for Microsoft.Bcl.Async (not served here): TaskEx forwards to Task, with only the members the project calls.
using System.Collections.Generic;

namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static Task Delay(int millisecondsDelay) => Task.Delay(millisecondsDelay);

        public static Task Delay(int millisecondsDelay, CancellationToken cancellationToken) => Task.Delay(millisecondsDelay, cancellationToken);

        public static Task<Task> WhenAny(params Task[] tasks) => Task.WhenAny(tasks);

        public static Task<T> FromResult<T>(T result) => Task.FromResult(result);

        public static Task<T> Run<T>(Func<Task<T>> function, CancellationToken cancellationToken) => Task.Run(function, cancellationToken);

        public static Task<T> Run<T>(Func<T> function, CancellationToken cancellationToken) => Task.Run(function, cancellationToken);
    }
}
