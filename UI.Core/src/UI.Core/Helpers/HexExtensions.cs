using System.Linq;

namespace UI.Core.Helpers
{
    public static class HexExtensions
    {
        // Bytes start..end (inclusive), each as prefix + two upper-case hex digits, joined by separator.
        public static string ToHex(this byte[] data, string prefix, string separator, int start, int end) =>
            string.Join(separator, data.Skip(start).Take(end - start + 1).Select(x => prefix + x.ToString("X2")));
    }
}
