using System;
using log4net;

namespace Jalterex.Functional
{
    /// <summary>
    /// Success, or failure with an error message. A success has a null Error.
    /// </summary>
    public class Result
    {
        protected Result(bool isSuccess, string error)
        {
            IsSuccess = isSuccess;
            Error = error;
        }

        public bool IsSuccess { get; }

        public bool IsFailure => !IsSuccess;

        public string Error { get; }

        public static Result Ok() => new Result(true, null);

        public static Result<T> Ok<T>(T value) => new Result<T>(true, null, value);

        /// <summary>
        /// Logs the error to the given log, if any, before returning.
        /// </summary>
        public static Result Fail(string error, ILog log = null)
        {
            log?.Error(error);
            return new Result(false, error);
        }

        public static Result<T> Fail<T>(string error, ILog log = null)
        {
            log?.Error(error);
            return new Result<T>(false, error, default(T));
        }

        public static Result Success() => Ok();

        public static Result<T> Success<T>(T value) => Ok(value);

        /// <summary>
        /// Failure and Success are aliases of Fail and Ok, and they never log.
        /// </summary>
        public static Result Failure(string error) => Fail(error);

        public static Result<T> Failure<T>(string error) => Fail<T>(error);

        public override string ToString() => IsSuccess ? "Ok" : $"Failed: {Error}";
    }

    public class Result<T> : Result
    {
        private readonly T _value;

        protected internal Result(bool isSuccess, string error, T value)
            : base(isSuccess, error)
        {
            _value = value;
        }

        /// <summary>
        /// Reading Value of a failure throws, so check IsSuccess first.
        /// </summary>
        public T Value => IsSuccess ? _value : throw new InvalidOperationException($"No value for a failed result: {Error}");

        /// <summary>
        /// Any T converts to a success, null included.
        /// </summary>
        public static implicit operator Result<T>(T value) => Ok(value);

        public override string ToString() => IsSuccess ? $"Ok: {_value}" : $"Failed: {Error}";
    }
}
