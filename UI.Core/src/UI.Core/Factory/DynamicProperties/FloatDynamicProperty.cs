namespace UI.Core.Factory.DynamicProperties
{
    public class FloatDynamicProperty : NumericDynamicPropertyBase<float>
    {
        public FloatDynamicProperty(dynamic value, dynamic increament, dynamic minValue, dynamic maxValue)
            : base((float)value, (float)increament, (float)minValue, (float)maxValue)
        {
        }

        public FloatDynamicProperty(float value, float increament = 1, float minValue = float.MinValue, float maxValue = float.MaxValue)
            : base(value, increament, minValue, maxValue)
        {
        }
    }
}
