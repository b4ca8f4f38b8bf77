/*
 * Converts a typed value to parameter bytes by matching on the runtime value rather than on T,
 * producing the value array FileManagementParameter takes.
 */
using System;
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Models.FileManagement
{
    // Parameter value bytes: string = ASCII, byte = 1 byte, ushort/uint = big-endian.
    public static class FileManagementParameterValue<T>
    {
        public static byte[] Create(T value)
        {
            switch (value)
            {
                case string text: return Encoding.ASCII.GetBytes(text);
                case byte b: return new[] { b };
                case ushort u16: return EndianBitConverter.GetBytes(u16);
                case uint u32: return EndianBitConverter.GetBytes(u32);
                // Any other type ends up here and throws. So does a null value of any T, because
                // type patterns never match null.
                default: throw new NotSupportedException($"File management parameter of type {typeof(T).Name}");
            }
        }
    }
}
