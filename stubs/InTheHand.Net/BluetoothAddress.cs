// Stand-in for 32feet.NET's InTheHand.Net.BluetoothAddress (not served here): a 48-bit address of 12 hex digits.
using System;
using System.Globalization;
using System.Linq;

namespace InTheHand.Net
{
    public sealed class BluetoothAddress : IEquatable<BluetoothAddress>
    {
        private readonly ulong _value;

        private BluetoothAddress(ulong value)
        {
            _value = value;
        }

        public static bool TryParse(string s, out BluetoothAddress result)
        {
            result = null;
            string digits = s?.Replace(":", string.Empty);

            if (digits == null || digits.Length != 12 ||
                !ulong.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ulong value))
            {
                return false;
            }

            result = new BluetoothAddress(value);
            return true;
        }

        public bool Equals(BluetoothAddress other) => other is not null && other._value == _value;

        public override bool Equals(object obj) => Equals(obj as BluetoothAddress);

        public override int GetHashCode() => _value.GetHashCode();

        public static bool operator ==(BluetoothAddress a, BluetoothAddress b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(BluetoothAddress a, BluetoothAddress b) => !(a == b);

        public override string ToString() => string.Join(":", BitConverter.GetBytes(_value).Take(6).Reverse().Select(x => x.ToString("X2", CultureInfo.InvariantCulture)));
    }
}
