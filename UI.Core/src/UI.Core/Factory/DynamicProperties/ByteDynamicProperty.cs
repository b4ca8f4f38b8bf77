namespace UI.Core.Factory.DynamicProperties
{
    public class ByteDynamicProperty : NumericDynamicPropertyBase<byte>
    {
        public ByteDynamicProperty(dynamic value, dynamic increament, dynamic minValue, dynamic maxValue)
            : base((byte)value, (byte)increament, (byte)minValue, (byte)maxValue)
        {
        }

        public ByteDynamicProperty(byte value, byte increament = 1, byte minValue = byte.MinValue, byte maxValue = byte.MaxValue)
            : base(value, increament, minValue, maxValue)
        {
        }
    }
}
