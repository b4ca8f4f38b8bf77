/*
 * Holds up to 64 feature flags as the bits of one ulong, where bit i set means feature i is on.
 * DeviceBase enables all of them when it is created.
 */
using System.Collections.Generic;

namespace UI.Core.Device
{
    public sealed class FeatureCollection
    {
        private ulong _features;

        public bool IsEmpty
        {
            get
            {
                return _features == 0;
            }
        }

        public IEnumerable<int> GetFeatures()
        {
            // Yields ids in ascending order, so a mask of 0b1010 yields 1 and then 3.
            for (int i = 0; i < 64; i++)
            {
                ulong featureId = 1UL << i;
                if ((_features & featureId) != 0)
                {
                    yield return i;
                }
            }
        }

        public bool HasFeature(int id)
        {
            // C# uses only the low six bits of a ulong shift count, so ids outside 0 to 63 wrap,
            // with 65 acting as 1. The same holds in Enable and Disable.
            ulong featureId = 1UL << id;
            return (_features & featureId) != 0;
        }

        public void Clear()
        {
            _features = 0;
        }

        public void EnableAll()
        {
            _features = ulong.MaxValue;
        }

        public void Enable(int id)
        {
            _features |= 1UL << id;
        }

        public void Disable(int id)
        {
            _features &= ~(1UL << id);
        }

        public void Set(int id, bool value)
        {
            if (value)
            {
                Enable(id);
            }
            else
            {
                Disable(id);
            }
        }

        public void Set(ulong features)
        {
            _features = features;
        }
    }
}
