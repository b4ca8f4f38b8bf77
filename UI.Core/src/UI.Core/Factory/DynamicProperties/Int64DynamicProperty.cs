/*
 * Wraps a long as a numeric dynamic property. The dynamic constructor casts each runtime argument
 * to Int64, and the typed one defaults to step 1 over the whole Int64 range.
 */
using System;

namespace UI.Core.Factory.DynamicProperties
{
    public class Int64DynamicProperty: NumericDynamicPropertyBase<Int64>
    {
        public Int64DynamicProperty(dynamic value, dynamic increment, dynamic minValue, dynamic maxValue)
            : base((Int64)value, (Int64)increment, (Int64)minValue, (Int64)maxValue)
        {
        }

        public Int64DynamicProperty(Int64 value, Int64 increment = 1, Int64 minValue = Int64.MinValue, Int64 maxValue = Int64.MaxValue)
            : base(value, increment, minValue, maxValue)
        {
        }
    }
}
