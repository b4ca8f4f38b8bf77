/*
 * Numeric property with ushort values, covering the whole ushort range unless limits are given.
 */
namespace UI.Core.Factory.DynamicProperties
{
    public class UInt16DynamicProperty : NumericDynamicPropertyBase<ushort>
    {
        public UInt16DynamicProperty(ushort value, ushort increment = 1, ushort minValue = ushort.MinValue, ushort maxValue = ushort.MaxValue)
            : base(value, increment, minValue, maxValue)
        {
        }
    }
}
