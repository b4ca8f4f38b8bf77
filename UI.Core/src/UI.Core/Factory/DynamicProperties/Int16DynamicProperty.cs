/*
 * Wraps a short as a numeric dynamic property. The dynamic constructor casts each argument to
 * short, and the typed one defaults to step 1 over the full Int16 range.
 */
namespace UI.Core.Factory.DynamicProperties
{
    public class Int16DynamicProperty : NumericDynamicPropertyBase<short>
    {
        public Int16DynamicProperty(dynamic value, dynamic increment, dynamic minValue, dynamic maxValue)
            : base((short)value, (short)increment, (short)minValue, (short)maxValue)
        {
        }

        public Int16DynamicProperty(short value, short increment = 1, short minValue = short.MinValue, short maxValue = short.MaxValue)
            : base(value, increment, minValue, maxValue)
        {
        }
    }
}
