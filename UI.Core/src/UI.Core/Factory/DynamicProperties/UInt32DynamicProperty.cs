/*
 * Numeric property with uint values, covering the whole uint range unless limits are given.
 */
namespace UI.Core.Factory.DynamicProperties
{
    public class UInt32DynamicProperty : NumericDynamicPropertyBase<uint>
    {
        public UInt32DynamicProperty(uint value, uint increment = 1, uint minValue = uint.MinValue, uint maxValue = uint.MaxValue)
            : base(value, increment, minValue, maxValue)
        {
        }
    }
}
