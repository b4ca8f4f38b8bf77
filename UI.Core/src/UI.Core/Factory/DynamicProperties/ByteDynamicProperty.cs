/*
 * Wraps a byte as a numeric dynamic property. The dynamic constructor casts each runtime argument
 * to byte, and the typed one defaults to step 1 over the full byte range.
 */
namespace UI.Core.Factory.DynamicProperties
{
    public class ByteDynamicProperty : NumericDynamicPropertyBase<byte>
    {
        public ByteDynamicProperty(dynamic value, dynamic increment, dynamic minValue, dynamic maxValue)
            : base((byte)value, (byte)increment, (byte)minValue, (byte)maxValue)
        {
        }

        public ByteDynamicProperty(byte value, byte increment = 1, byte minValue = byte.MinValue, byte maxValue = byte.MaxValue)
            : base(value, increment, minValue, maxValue)
        {
        }
    }
}
