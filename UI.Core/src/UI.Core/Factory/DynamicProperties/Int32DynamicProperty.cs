/*
 * Numeric property with int values, unbounded and stepping by 1 unless limits are given.
 */
namespace UI.Core.Factory.DynamicProperties
{
    public class Int32DynamicProperty : NumericDynamicPropertyBase<int>
    {
        public Int32DynamicProperty(int value, int increment = 1, int minValue = int.MinValue, int maxValue = int.MaxValue)
            : base(value, increment, minValue, maxValue)
        {
        }
    }
}
