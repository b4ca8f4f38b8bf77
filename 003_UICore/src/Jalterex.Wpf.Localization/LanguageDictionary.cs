using System.Collections.Generic;
using System.Globalization;

namespace Jalterex.Wpf.Localization
{
    public sealed class LanguageDictionary
    {
        public static LanguageDictionary Current { get; set; } = new LanguageDictionary();

        public Dictionary<string, string> Entries { get; } = new Dictionary<string, string>();

        public string Translate(string key, string member, string fallback, object[] args)
        {
            if (!string.IsNullOrEmpty(member))
                key = key + "." + member;

            var text = key != null && Entries.TryGetValue(key, out var entry) ? entry : fallback;
            return text == null || args == null || args.Length == 0 ? text : string.Format(CultureInfo.CurrentCulture, text, args);
        }
    }
}
