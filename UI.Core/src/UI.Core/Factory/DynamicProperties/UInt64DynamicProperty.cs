/*
 * Wraps an unsigned long as a numeric dynamic property. The dynamic constructor casts each
 * argument to UInt64, and the typed one defaults to step 1 from 0 to UInt64.MaxValue.
 */
using System;

namespace UI.Core.Factory.DynamicProperties
{
    public class UInt64DynamicProperty : NumericDynamicPropertyBase<UInt64>
    {
        public UInt64DynamicProperty(dynamic value, dynamic increment, dynamic minValue, dynamic maxValue)
            : base((UInt64)value, (UInt64)increment, (UInt64)minValue, (UInt64)maxValue)
        {
        }

        public UInt64DynamicProperty(UInt64 value, UInt64 increment = 1, UInt64 minValue = UInt64.MinValue, UInt64 maxValue = UInt64.MaxValue)
            : base(value, increment, minValue, maxValue)
        {
        }
    }
}
