/*
 * Wraps a float as a numeric dynamic property. The dynamic constructor casts each argument to
 * float, and the typed one defaults to step 1 between float.MinValue and float.MaxValue.
 */
namespace UI.Core.Factory.DynamicProperties
{
    public class FloatDynamicProperty : NumericDynamicPropertyBase<float>
    {
        public FloatDynamicProperty(dynamic value, dynamic increment, dynamic minValue, dynamic maxValue)
            : base((float)value, (float)increment, (float)minValue, (float)maxValue)
        {
        }

        public FloatDynamicProperty(float value, float increment = 1, float minValue = float.MinValue, float maxValue = float.MaxValue)
            : base(value, increment, minValue, maxValue)
        {
        }
    }
}
