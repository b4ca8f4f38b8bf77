using System;

namespace Jalterex.FirmwareUpdater
{
    internal static class ByteArrayPritify
    {
        public static string Pritify(this byte[] array, int offset, int count) =>
            BitConverter.ToString(array, offset, count).Replace('-', ' ');
    }
}
