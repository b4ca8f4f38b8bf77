using System.Globalization;

namespace Jalterex.Wpf.Localization
{
    // No language is loaded: every text is its unlocalized fallback.
    public sealed class LanguageDictionary
    {
        public static LanguageDictionary Current { get; } = new LanguageDictionary();

        public string Translate(string key, string member, string fallback, object[] args) =>
            fallback == null || args == null || args.Length == 0 ? fallback : string.Format(CultureInfo.CurrentCulture, fallback, args);
    }
}
