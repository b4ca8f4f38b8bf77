using System;

namespace Jalterex.FirmwareUpdater
{
    internal static class ByteArrayPrettify
    {
        /// <summary>
        /// Formats bytes as uppercase hex pairs separated by spaces, for example "0A FF 10".
        /// </summary>
        public static string Prettify(this byte[] array, int offset, int count) =>
            BitConverter.ToString(array, offset, count).Replace('-', ' ');
    }
}
