/*
 * Typed layer of a dynamic property: it holds the value and parses and checks text into it.
 * Subclasses supply stricter parsing and range rules.
 */
using System;
using System.Globalization;

namespace UI.Core.Factory.DynamicProperties
{
    public abstract class DynamicPropertyBase<T> : DynamicPropertyBase
    {
        private T _value;

        public T Value
        {
            get => _value;
            set
            {
                // Dependencies are told only when SetProperty returns true, so assigning an equal
                // value notifies none of them.
                if (SetProperty(ref _value, value))
                    NotifyDependencies();
            }
        }

        public override dynamic GetValue() => Value;

        protected override bool Apply(string text, bool validate)
        {
            // With validate false, as when resetting to a default, an out-of-range value is still
            // applied. A failed parse never is.
            if (!TryParse(text, out var value) || validate && !IsValid(value))
                return false;

            Value = value;
            return true;
        }

        protected virtual bool TryParse(string text, out T value)
        {
            try
            {
                // The base parsing uses Convert.ChangeType with the invariant culture. Any other
                // exception type still propagates.
                value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                value = default(T);
                return false;
            }
        }

        protected virtual bool IsValid(T value) => true;
    }
}
