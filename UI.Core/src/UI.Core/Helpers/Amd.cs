using System;
using System.Linq;
using SerialPortWrapper;
using UI.Core.Communication.Commands;

namespace UI.Core.Helpers
{
    // Answer to ReadPropertiesCommand: <N> <group id> x N <2 reserved bytes, 0> <page count> x N, any tail ignored.
    // Group g holds the parameters g*1000 .. g*1000+999; each page is read with the advanced command built from
    // Conventions.AdvancedCommand.GetAmdProperties(group, page) and answers as Responses.AmdPageResponse describes.
    public static class Amd
    {
        /// <summary>
        /// Ids 0 through 65, one byte each: 66 entries.
        /// </summary>
        public static byte[] GenerateConfigurationIdsSet() => Enumerable.Range(0, 66).Select(x => (byte)x).ToArray();

        /// <summary>
        /// Length &gt; 0 is tested before HeaderLength reads data[0]. Any failed check gives 0,
        /// which looks the same as a stored zero byte. A negative offset still throws.
        /// </summary>
        public static int CheckHeader(byte[] data, int offset) =>
            data != null && data.Length > 0 && data.Length >= HeaderLength(data) && offset < data.Length ? data[offset] : 0;

        // Drops one byte of the tail after the header; the header itself stays.
        public static byte[] RemoveBrec(byte[] data) =>
            data.Length > 0 && data.Length > HeaderLength(data) ? data.Take(data.Length - 1).ToArray() : data;

        // ":cfg_amdkey:<value, hex>\r" -> keyword answer (KeywordInfo); FF removes the keyword.
        public static ICommand SetAmdKeyProperty(byte[] value) => new TextCommand($":cfg_amdkey:{Convert.ToHexString(value)}\r");

        /// <summary>
        /// Count byte + N group ids + 2 reserved + N page counts. Example: N = 2 gives 1 + 2 + 2 +
        /// 2 = 7 = 2*2+3.
        /// </summary>
        private static int HeaderLength(byte[] data) => 2 * data[0] + 3;
    }
}
