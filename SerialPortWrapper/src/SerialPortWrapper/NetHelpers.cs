using System;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.Threading.Tasks;

namespace SerialPortWrapper
{
    /// <summary>
    /// Converts values to and from big-endian (network order) bytes on any host. On a little-endian
    /// host it swaps; on a big-endian host BitConverter already matches.
    /// </summary>
    public static class EndianBitConverter
    {
        #region BitConverter mirrored methods

        static EndianBitConverter()
        {
            // Captured once, since host byte order cannot change at run time.
            IsLittleEndian = BitConverter.IsLittleEndian;
        }

        public static bool IsLittleEndian { get; }

        #region GetBytes

        /// <summary>
        /// For example, 0x01020304 gives {01,02,03,04} on any host.
        /// </summary>
        public static byte[] GetBytes(int value)
        {
            return BitConverter.GetBytes(IsLittleEndian ? Bytes.Swap(value) : value);
        }
        public static byte[] GetBytes(uint value)
        {
            return BitConverter.GetBytes(IsLittleEndian ? Bytes.Swap(value) : value);
        }
        public static byte[] GetBytes(short value)
        {
            return BitConverter.GetBytes(IsLittleEndian ? Bytes.Swap(value) : value);
        }
        public static byte[] GetBytes(ushort value)
        {
            return BitConverter.GetBytes(IsLittleEndian ? Bytes.Swap(value) : value);
        }
        public static byte[] GetBytes(long value)
        {
            return BitConverter.GetBytes(IsLittleEndian ? Bytes.Swap(value) : value);
        }
        public static byte[] GetBytes(ulong value)
        {
            return BitConverter.GetBytes(IsLittleEndian ? Bytes.Swap(value) : value);
        }
        /// <summary>
        /// Reversing BitConverter's bytes gives the same big-endian layout as the integer
        /// overloads.
        /// </summary>
        public static byte[] GetBytes(float value)
        {
            var array = BitConverter.GetBytes(value);
            if (IsLittleEndian) Array.Reverse(array);
            return array;
        }
        public static byte[] GetBytes(double value)
        {
            var array = BitConverter.GetBytes(value);
            if (IsLittleEndian) Array.Reverse(array);
            return array;
        }
        /// <summary>
        /// ASCII bytes
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] GetBytes(string value)
        {
            return System.Text.Encoding.ASCII.GetBytes(value);
        }

        #endregion

        #region ToXXXX

        /// <summary>
        /// Reads 4 bytes at position as big-endian: {00,00,01,02} gives 258. Throws when fewer than
        /// 4 bytes remain from position.
        /// </summary>
        public static uint ToUInt32(byte[] bytes, int position = 0)
        {
            var value = BitConverter.ToUInt32(bytes, position);
            return IsLittleEndian ? Bytes.Swap(value) : value;
        }
        public static int ToInt32(byte[] bytes, int position = 0)
        {
            var value = BitConverter.ToInt32(bytes, position);
            return IsLittleEndian ? Bytes.Swap(value) : value;
        }
        /// <summary>
        /// BlueToothReader uses this for the payload length at header offset 10. For example,
        /// {00,10} gives 16.
        /// </summary>
        public static ushort ToUInt16(byte[] bytes, int position = 0)
        {
            var value = BitConverter.ToUInt16(bytes, position);
            return IsLittleEndian ? Bytes.Swap(value) : value;
        }
        public static short ToInt16(byte[] bytes, int position = 0)
        {
            var value = BitConverter.ToInt16(bytes, position);
            return IsLittleEndian ? Bytes.Swap(value) : value;
        }
        public static ulong ToUInt64(byte[] bytes, int position = 0)
        {
            var value = BitConverter.ToUInt64(bytes, position);
            return IsLittleEndian ? Bytes.Swap(value) : value;
        }
        public static long ToInt64(byte[] bytes, int position = 0)
        {
            var value = BitConverter.ToInt64(bytes, position);
            return IsLittleEndian ? Bytes.Swap(value) : value;
        }

        /// <summary>
        /// {0x01,0xAB} gives "0x01AB". An empty array gives "" without the prefix.
        /// </summary>
        public static string ToHexString(byte[] bytes)
        {
            if (bytes.Length == 0)
                return string.Empty;

            var hex = BitConverter.ToString(bytes)
                .Replace("-", "");
            return $"0x{hex}";
        }

        /// <summary>
        /// Uses only the first 4 bytes, big-endian, as the raw float bits.
        /// </summary>
        public static float ToSingle(byte[] bytes)
        {
            return BitConverter.Int32BitsToSingle(ToInt32(bytes, 0));
        }

        /// <summary>
        /// Uses only the first 8 bytes, big-endian, as the raw double bits.
        /// </summary>
        public static double ToDouble(byte[] bytes)
        {
            return BitConverter.Int64BitsToDouble(ToInt64(bytes, 0));
        }

        #endregion

        /// <summary>
        /// Defined for convenience
        /// </summary>
        public static string ToStringValue(byte[] bytes)
        {
            if (bytes.Length == 0)
                return string.Empty;
            return System.Text.Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Defined for convenience - simply first byte from array
        /// </summary>
        public static byte ToByte(byte[] bytes)
        {
            // An empty array throws IndexOutOfRangeException.
            return bytes[0];
        }

        /// <summary>
        /// Defined for convenience - simply first byte from array
        /// </summary>
        public static sbyte ToSByte(byte[] bytes)
        {
            return (sbyte)bytes[0];
        }

        /// <summary>
        /// Extension class for the code to be more readable left to right
        /// e.g. value.Swap()
        /// </summary>
        static class Bytes
        {
            /// <summary>
            /// Convert short from network byte order to host byte order
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public static short Swap(short value)
            {
                // 0x1234 becomes 0x3412. Masking after the shift drops the sign-extension bits of
                // negative values.
                return (short)((value >> 8 & 0xFF) | ((value & 0xFF) << 8));
            }
            /// <summary>
            /// Convert ushort from network byte order to host byte order
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public static ushort Swap(ushort value)
            {
                // 0x1234 becomes 0x3412.
                return (ushort)((value >> 8 & 0xFF) | ((value & 0xFF) << 8));
            }
            /// <summary>
            /// Convert int from network byte order to host byte order
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public static int Swap(int value)
            {
                // 0x01020304 becomes 0x04030201. A low byte of 0x80 or more yields a negative
                // result.
                return (int)((value >> 24 & 0xFF) | (((value >> 16) & 0xFF) << 8) | (((value >> 8) & 0xFF) << 16) |
                        ((value & 0xFF) << 24));
            }
            /// <summary>
            /// Convert uint from network byte order to host byte order
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public static uint Swap(uint value)
            {
                // 0x01020304 becomes 0x04030201.
                return (uint)((value >> 24 & 0xFF) | ((value >> 16 & 0xFF) << 8) | ((value >> 8 & 0xFF) << 16) |
                        ((value & 0xFF) << 24));
            }
            /// <summary>
            /// Convert long from network byte order to host byte order
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public static long Swap(long value)
            {
                // Each byte is masked before it moves, so sign extension from a negative value
                // cannot leak into the upper bytes.
                return (long)((value >> 56 & 0xFF) | ((value >> 48 & 0xFF) << 8) | ((value >> 40 & 0xFF) << 16) |
                        ((value >> 32 & 0xFF) << 24) | ((value >> 24 & 0xFF) << 32) | ((value >> 16 & 0xFF) << 40) |
                        ((value >> 8 & 0xFF) << 48) | ((value & 0xFF) << 56));
            }

            /// <summary>
            /// Convert ulong from network byte order to host byte order
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public static ulong Swap(ulong value)
            {
                // Reverses all 8 bytes: 0x0102030405060708 becomes 0x0807060504030201.
                return (ulong)((value >> 56 & 0xFF) | ((value >> 48 & 0xFF) << 8) |
                        ((value >> 40 & 0xFF) << 16) | ((value >> 32 & 0xFF) << 24) |
                        ((value >> 24 & 0xFF) << 32) | ((value >> 16 & 0xFF) << 40) |
                        ((value >> 8 & 0xFF) << 48) | ((value & 0xFF) << 56));
            }

            #endregion

            #region PortablePCL.Extensions

            #region Copy to Array
            /// <summary>
            /// Copy value byte by byte, least significant byte first, to array at offset position
            /// </summary>
            /// <param name="array">target array</param>
            /// <param name="value">bytes to copy</param>
            /// <param name="offset">offset where bytes will be written</param>
            public static void CopyToArray(byte[] array, ushort value, int offset)
            {
                // Writes little-endian, the opposite of GetBytes: 0x1234 gives {34,12}. Needs 2
                // bytes from offset; a short array throws after the first byte is written.
                array[offset++] = (byte)(value & 0xFF);
                array[offset] = (byte)((value >> 8) & 0xFF);
            }
            /// <summary>
            /// Copy value byte by byte, least significant byte first, to array at offset position
            /// </summary>
            /// <param name="array">target array</param>
            /// <param name="value">bytes to copy</param>
            /// <param name="offset">offset where bytes will be written</param>
            public static void CopyToArray(byte[] array, short value, int offset)
            {
                // Same layout as the ushort overload: -2 (0xFFFE) gives {FE,FF}.
                array[offset++] = (byte)(value & 0xFF);
                array[offset] = (byte)((value >> 8) & 0xFF);
            }
            /// <summary>
            /// Copy value byte by byte, least significant byte first, to array at offset position
            /// </summary>
            /// <param name="array">target array</param>
            /// <param name="value">bytes to copy</param>
            /// <param name="offset">offset where bytes will be written</param>
            public static void CopyToArray(byte[] array, uint value, int offset)
            {
                // 0x01020304 gives {04,03,02,01}. Needs 4 bytes from offset; earlier bytes stay
                // written if it throws.
                array[offset++] = (byte)(value & 0xFF);
                array[offset++] = (byte)((value >> 8) & 0xFF);
                array[offset++] = (byte)((value >> 16) & 0xFF);
                array[offset] = (byte)((value >> 24) & 0xFF);
            }
            /// <summary>
            /// Copy value byte by byte, least significant byte first, to array at offset position
            /// </summary>
            /// <param name="array">target array</param>
            /// <param name="value">bytes to copy</param>
            /// <param name="offset">offset where bytes will be written</param>
            public static void CopyToArray(byte[] array, int value, int offset)
            {
                // Same layout as the uint overload, including for negative values.
                array[offset++] = (byte)(value & 0xFF);
                array[offset++] = (byte)((value >> 8) & 0xFF);
                array[offset++] = (byte)((value >> 16) & 0xFF);
                array[offset] = (byte)((value >> 24) & 0xFF);
            }

            /// <summary>
            /// Copy value byte by byte, least significant byte first, to array at offset position
            /// </summary>
            /// <param name="array">target array</param>
            /// <param name="value">bytes to copy</param>
            /// <param name="offset">offset where bytes will be written</param>
            public static void CopyToArray(byte[] array, ulong value, int offset)
            {
                // Needs 8 bytes from offset, least significant byte first.
                array[offset++] = (byte)(value & 0xFF);
                array[offset++] = (byte)((value >> 8) & 0xFF);
                array[offset++] = (byte)((value >> 16) & 0xFF);
                array[offset++] = (byte)((value >> 24) & 0xFF);
                array[offset++] = (byte)((value >> 32) & 0xFF);
                array[offset++] = (byte)((value >> 40) & 0xFF);
                array[offset++] = (byte)((value >> 48) & 0xFF);
                array[offset] = (byte)((value >> 56) & 0xFF);
            }
            /// <summary>
            /// Copy value byte by byte, least significant byte first, to array at offset position
            /// </summary>
            /// <param name="array">target array</param>
            /// <param name="value">bytes to copy</param>
            /// <param name="offset">offset where bytes will be written</param>
            public static void CopyToArray(byte[] array, long value, int offset)
            {
                // Same layout as the ulong overload, including for negative values.
                array[offset++] = (byte)(value & 0xFF);
                array[offset++] = (byte)((value >> 8) & 0xFF);
                array[offset++] = (byte)((value >> 16) & 0xFF);
                array[offset++] = (byte)((value >> 24) & 0xFF);
                array[offset++] = (byte)((value >> 32) & 0xFF);
                array[offset++] = (byte)((value >> 40) & 0xFF);
                array[offset++] = (byte)((value >> 48) & 0xFF);
                array[offset] = (byte)((value >> 56) & 0xFF);
            }
            #endregion

            #endregion
        }
    }
}
