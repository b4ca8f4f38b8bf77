/*
 * Numeric property with double values, unbounded and stepping by 1 unless limits are given.
 */
namespace UI.Core.Factory.DynamicProperties
{
    public class DoubleDynamicProperty : NumericDynamicPropertyBase<double>
    {
        public DoubleDynamicProperty(double value, double increment = 1, double minValue = double.MinValue, double maxValue = double.MaxValue)
            : base(value, increment, minValue, maxValue)
        {
        }
    }
}
