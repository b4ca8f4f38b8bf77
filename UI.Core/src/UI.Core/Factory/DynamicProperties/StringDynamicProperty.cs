/*
 * String property whose only rule is an inclusive length range. It starts empty.
 */
namespace UI.Core.Factory.DynamicProperties
{
    public class StringDynamicProperty : GenericDynamicPropertyBase<string>
    {
        public StringDynamicProperty(int minLength, int maxLength)
        {
            MinLength = minLength;
            MaxLength = maxLength;
            Value = string.Empty;
        }

        public int MinLength { get; }

        public int MaxLength { get; }

        protected override bool TryParse(string text, out string value)
        {
            // Null becomes empty, so a null text passes the range check only when MinLength is 0.
            value = text ?? string.Empty;
            return true;
        }

        protected override bool IsValid(string value) => value.Length >= MinLength && value.Length <= MaxLength;
    }
}
