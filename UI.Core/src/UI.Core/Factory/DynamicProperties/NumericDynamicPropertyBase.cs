/*
 * Adds an increment and an inclusive min/max range to a numeric property and parses text in the
 * invariant culture.
 */
using System.Globalization;
using System.Numerics;

namespace UI.Core.Factory.DynamicProperties
{
    public abstract class NumericDynamicPropertyBase<T> : GenericDynamicPropertyBase<T> where T : struct, INumber<T>
    {
        private T _minValue;
        private T _maxValue;

        protected NumericDynamicPropertyBase(T value, T increment, T minValue, T maxValue)
        {
            Increment = increment;
            _minValue = minValue;
            _maxValue = maxValue;
            // Value is assigned directly rather than through Apply, so the start value is never
            // range-checked.
            Value = value;
        }

        public T Increment { get; }

        public T MinValue { get => _minValue; set => SetProperty(ref _minValue, value); }

        public T MaxValue { get => _maxValue; set => SetProperty(ref _maxValue, value); }

        /// <summary>
        /// Leading and trailing spaces are trimmed. A null text fails to parse.
        /// </summary>
        protected override bool TryParse(string text, out T value) =>
            T.TryParse(text?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        /// <summary>
        /// The bounds are read at check time, so a MinValue set later, for example by a dependency,
        /// applies to later edits only.
        /// </summary>
        protected override bool IsValid(T value) => value >= MinValue && value <= MaxValue;
    }
}
