using System;

namespace Jalterex.Functional
{
    public struct Maybe<T>
    {
        private readonly T _value;

        private Maybe(T value)
        {
            _value = value;
            // Wrapping null gives an empty Maybe.
            HasValue = value != null;
        }

        public bool HasValue { get; }

        public T Value => HasValue ? _value : throw new InvalidOperationException("Maybe has no value");

        public static implicit operator Maybe<T>(T value) => new Maybe<T>(value);

        /// <summary>
        /// A failed result becomes an empty Maybe, and its error is dropped.
        /// </summary>
        public static implicit operator Maybe<T>(Result<T> result) => result.IsSuccess ? new Maybe<T>(result.Value) : default(Maybe<T>);
    }
}
