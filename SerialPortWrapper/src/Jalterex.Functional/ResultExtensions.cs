using System;
using System.Threading.Tasks;
using log4net;

namespace Jalterex.Functional
{
    /// <summary>
    /// Chaining helpers. Each step runs only while the result succeeds, and the first failure's
    /// error passes through unchanged. Failures passed on are not logged again. The async overloads
    /// await with ConfigureAwait(false).
    /// </summary>
    public static class ResultExtensions
    {
        public static Result<T> ToResult<T>(this Maybe<T> maybe, string error) => maybe.ToResult(error, null);

        /// <summary>
        /// An empty Maybe becomes a failure with the given error, logged when a log is passed.
        /// </summary>
        public static Result<T> ToResult<T>(this Maybe<T> maybe, string error, ILog log) =>
            maybe.HasValue ? Result.Ok(maybe.Value) : Result.Fail<T>(error, log);

        public static Task<Result<T>> ToResult<T>(this Task<Maybe<T>> maybe, string error) => maybe.ToResult(error, null);

        public static async Task<Result<T>> ToResult<T>(this Task<Maybe<T>> maybe, string error, ILog log) =>
            (await maybe.ConfigureAwait(false)).ToResult(error, log);

        /// <summary>
        /// A success holding null becomes a failure with the given error. An existing failure keeps
        /// its own error.
        /// </summary>
        public static Result<T> ToResult<T>(this Result<T> result, string error) =>
            result.IsFailure || result.Value != null ? result : Result.Fail<T>(error);

        public static async Task<Result<T>> ToResult<T>(this Task<Result<T>> result, string error) =>
            (await result.ConfigureAwait(false)).ToResult(error);

        /// <summary>
        /// Null gives a failure, with "No value" by default.
        /// </summary>
        public static Result<T> ToResult<T>(this T value, string error = "No value") =>
            value != null ? Result.Ok(value) : Result.Fail<T>(error);

        public static Task<Result<T>> ToTaskResult<T>(this Maybe<T> maybe, string error) =>
            Task.FromResult(maybe.ToResult(error));

        /// <summary>
        /// The returned value is wrapped as a success, even when it is null.
        /// </summary>
        public static Result<K> OnSuccess<T, K>(this Result<T> result, Func<T, K> func) =>
            result.IsSuccess ? Result.Ok(func(result.Value)) : Result.Fail<K>(result.Error);

        /// <summary>
        /// On failure the error is copied into a new Result&lt;K&gt;, because a Result&lt;T&gt;
        /// cannot be returned as Result&lt;K&gt;.
        /// </summary>
        public static Result<K> OnSuccess<T, K>(this Result<T> result, Func<T, Result<K>> func) =>
            result.IsSuccess ? func(result.Value) : Result.Fail<K>(result.Error);

        public static async Task<Result<K>> OnSuccess<T, K>(this Result<T> result, Func<T, Task<Result<K>>> func) =>
            result.IsSuccess ? await func(result.Value).ConfigureAwait(false) : Result.Fail<K>(result.Error);

        public static async Task<Result> OnSuccess<T>(this Result<T> result, Func<T, Task<Result>> func) =>
            result.IsSuccess ? await func(result.Value).ConfigureAwait(false) : Result.Fail(result.Error);

        /// <summary>
        /// The action runs only on success. The original result is returned either way.
        /// </summary>
        public static async Task<Result> OnSuccess(this Task<Result> task, Action action)
        {
            Result result = await task.ConfigureAwait(false);
            if (result.IsSuccess)
                action();
            return result;
        }

        public static async Task<Result> OnSuccess(this Task<Result> task, Func<Task<Result>> func)
        {
            Result result = await task.ConfigureAwait(false);
            // On success the result of func replaces this one.
            return result.IsSuccess ? await func().ConfigureAwait(false) : result;
        }

        public static async Task<Result<K>> OnSuccess<K>(this Task<Result> task, Func<Task<Result<K>>> func)
        {
            Result result = await task.ConfigureAwait(false);
            return result.IsSuccess ? await func().ConfigureAwait(false) : Result.Fail<K>(result.Error);
        }

        public static async Task<Result<K>> OnSuccess<K>(this Task<Result> task, Func<Task<Maybe<K>>> func)
        {
            Result result = await task.ConfigureAwait(false);
            // A success followed by an empty Maybe gives the failure "No value".
            return result.IsSuccess ? (await func().ConfigureAwait(false)).ToResult("No value") : Result.Fail<K>(result.Error);
        }

        public static async Task<Result<T>> OnSuccess<T>(this Task<Result<T>> task, Action action)
        {
            Result<T> result = await task.ConfigureAwait(false);
            if (result.IsSuccess)
                action();
            return result;
        }

        public static async Task<Result<T>> OnSuccess<T>(this Task<Result<T>> task, Action<T> action)
        {
            Result<T> result = await task.ConfigureAwait(false);
            if (result.IsSuccess)
                action(result.Value);
            return result;
        }

        public static async Task<Result> OnSuccess<T>(this Task<Result<T>> task, Func<T, Result> func)
        {
            Result<T> result = await task.ConfigureAwait(false);
            return result.IsSuccess ? func(result.Value) : Result.Fail(result.Error);
        }

        public static async Task<Result<K>> OnSuccess<T, K>(this Task<Result<T>> task, Func<T, Result<K>> func) =>
            (await task.ConfigureAwait(false)).OnSuccess(func);

        public static async Task<Result<K>> OnSuccess<T, K>(this Task<Result<T>> task, Func<T, Task<Result<K>>> func) =>
            await (await task.ConfigureAwait(false)).OnSuccess(func).ConfigureAwait(false);

        public static async Task<Result> OnSuccess<T>(this Task<Result<T>> task, Func<T, Task<Result>> func) =>
            await (await task.ConfigureAwait(false)).OnSuccess(func).ConfigureAwait(false);

        /// <summary>
        /// The value of a successful task is dropped, because func takes none.
        /// </summary>
        public static async Task<Result<K>> OnSuccess<T, K>(this Task<Result<T>> task, Func<Task<Result<K>>> func)
        {
            Result<T> result = await task.ConfigureAwait(false);
            return result.IsSuccess ? await func().ConfigureAwait(false) : Result.Fail<K>(result.Error);
        }

        /// <summary>
        /// The action runs only on failure. The result is returned unchanged.
        /// </summary>
        public static async Task<Result> OnFailure(this Task<Result> task, Action action)
        {
            Result result = await task.ConfigureAwait(false);
            if (result.IsFailure)
                action();
            return result;
        }

        /// <summary>
        /// The action sees both outcomes, and the result is returned unchanged.
        /// </summary>
        public static async Task<Result> OnBoth(this Task<Result> task, Action<Result> action)
        {
            Result result = await task.ConfigureAwait(false);
            action(result);
            return result;
        }

        /// <summary>
        /// The predicate only sees successful values. When it returns false, the success becomes a
        /// failure with the given error.
        /// </summary>
        public static Result<T> Ensure<T>(this Result<T> result, Func<T, bool> predicate, string error) =>
            result.IsFailure || predicate(result.Value) ? result : Result.Fail<T>(error);

        public static async Task<Result<T>> Ensure<T>(this Task<Result<T>> task, Func<T, bool> predicate, string error) =>
            (await task.ConfigureAwait(false)).Ensure(predicate, error);

        /// <summary>
        /// Same as OnSuccess with a plain function.
        /// </summary>
        public static Result<K> Map<T, K>(this Result<T> result, Func<T, K> func) => result.OnSuccess(func);

        public static Result<T> TapSuccess<T>(this Result<T> result, Action<T> action)
        {
            if (result.IsSuccess)
                action(result.Value);
            return result;
        }

        /// <summary>
        /// A bare success gains the given value. A failure keeps its error.
        /// </summary>
        public static async Task<Result<T>> Snd<T>(this Task<Result> task, T value)
        {
            Result result = await task.ConfigureAwait(false);
            return result.IsSuccess ? Result.Ok(value) : Result.Fail<T>(result.Error);
        }
    }
}
