/*
 * Creates the typed dynamic property for a UiControl. It maps the control's double Min and Max
 * into the target type, picks the start value nearest zero, applies the XML default and then
 * commits. Commit makes each new property report WasModified false until it is edited.
 */
using System;
using System.Numerics;
using UI.Core.Config;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Factory
{
    // Builds the dynamic property of a UiControl: range from Min/Max (string: length), value from Default, committed.
    public static class PropertyObjectCreator
    {
        public static ObjectDynamicProperty CreateObjectDynamicProperty(UiControl c) => Init(new ObjectDynamicProperty(), c);

        /// <summary>
        /// String bounds are lengths. Min and Max are clamped to 0..int.MaxValue before the cast,
        /// so the unbounded defaults become 0 and int.MaxValue.
        /// </summary>
        public static StringDynamicProperty CreateStringDynamicProperty(UiControl c) =>
            Init(new StringDynamicProperty((int)Math.Clamp(c.Min, 0, int.MaxValue), (int)Math.Clamp(c.Max, 0, int.MaxValue)), c);

        /// <summary>
        /// Saturating conversion maps the unbounded defaults to the type's own limits; for byte
        /// they become 0 and 255. The start is the range value nearest zero: Min 5 and Max 10 start
        /// at 5, Min -10 and Max -3 start at -3.
        /// </summary>
        public static ByteDynamicProperty CreateByteDynamicProperty(UiControl c) =>
            Init(new ByteDynamicProperty(Start<byte>(c), 1, Limit<byte>(c.Min), Limit<byte>(c.Max)), c);

        public static Int16DynamicProperty CreateInt16DynamicProperty(UiControl c) =>
            Init(new Int16DynamicProperty(Start<short>(c), 1, Limit<short>(c.Min), Limit<short>(c.Max)), c);

        public static UInt16DynamicProperty CreateUInt16DynamicProperty(UiControl c) =>
            Init(new UInt16DynamicProperty(Start<ushort>(c), 1, Limit<ushort>(c.Min), Limit<ushort>(c.Max)), c);

        public static Int32DynamicProperty CreateInt32DynamicProperty(UiControl c) =>
            Init(new Int32DynamicProperty(Start<int>(c), 1, Limit<int>(c.Min), Limit<int>(c.Max)), c);

        public static UInt32DynamicProperty CreateUInt32DynamicProperty(UiControl c) =>
            Init(new UInt32DynamicProperty(Start<uint>(c), 1, Limit<uint>(c.Min), Limit<uint>(c.Max)), c);

        public static Int64DynamicProperty CreateInt64DynamicProperty(UiControl c) =>
            Init(new Int64DynamicProperty(Start<long>(c), 1, Limit<long>(c.Min), Limit<long>(c.Max)), c);

        public static UInt64DynamicProperty CreateUInt64DynamicProperty(UiControl c) =>
            Init(new UInt64DynamicProperty(Start<ulong>(c), 1, Limit<ulong>(c.Min), Limit<ulong>(c.Max)), c);

        public static FloatDynamicProperty CreateFloatDynamicProperty(UiControl c) =>
            Init(new FloatDynamicProperty(Start<float>(c), 1, Limit<float>(c.Min), Limit<float>(c.Max)), c);

        /// <summary>
        /// Double needs no conversion, so Min and Max pass through unchanged.
        /// </summary>
        public static DoubleDynamicProperty CreateDoubleDynamicProperty(UiControl c) =>
            Init(new DoubleDynamicProperty(Start<double>(c), 1, c.Min, c.Max), c);

        /// <summary>
        /// CreateSaturating clamps out-of-range values to the type's limits instead of throwing.
        /// </summary>
        private static T Limit<T>(double value) where T : INumber<T> => T.CreateSaturating(value);

        // The value closest to zero within the range.
        private static T Start<T>(UiControl c) where T : INumber<T> => Limit<T>(Math.Max(c.Min, Math.Min(0, c.Max)));

        private static T Init<T>(T property, UiControl c) where T : DynamicPropertyBase
        {
            // The Default text is applied without a range check and replaces the start value. If
            // it does not parse, the start value stays.
            property.Id = c.ParameterId;
            // With no Default, _default stays null, so later ResetToDefault() calls do nothing.
            if (!string.IsNullOrEmpty(c.Default))
                property.ResetToDefault(c.Default);

            // Records the current value as committed, so WasModified is false until the value
            // changes.
            property.Commit();
            return property;
        }
    }
}
