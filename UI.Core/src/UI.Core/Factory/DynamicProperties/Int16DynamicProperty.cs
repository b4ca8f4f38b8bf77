namespace UI.Core.Factory.DynamicProperties
{
    public class Int16DynamicProperty : NumericDynamicPropertyBase<short>
    {
        public Int16DynamicProperty(dynamic value, dynamic increament, dynamic minValue, dynamic maxValue)
            : base((short)value, (short)increament, (short)minValue, (short)maxValue)
        {
        }

        public Int16DynamicProperty(short value, short increament = 1, short minValue = short.MinValue, short maxValue = short.MaxValue)
            : base(value, increament, minValue, maxValue)
        {
        }
    }
}
