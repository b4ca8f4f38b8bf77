using SerialPortWrapper;

namespace UI.Core.Communication.Responses
{
    // Text answers are "<TAG>" or "<TAG>:<payload>", ended by "\r"; log lines before them are skipped.
    public static class TextResponse
    {
        public static string Payload(Response response, string tag)
        {
            var text = response?.Text;
            // Takes the first occurrence, so log lines before the tag are skipped; null when it is
            // missing.
            var start = text?.IndexOf("<" + tag + ">") ?? -1;
            if (start < 0)
                return null;
            // Skips "<TAG>" and an optional ':'; without a '\r' the rest of the text is the
            // payload.
            start += tag.Length + 2;
            if (start < text.Length && text[start] == ':')
                start++;
            var end = text.IndexOf('\r', start);
            return end < 0 ? text.Substring(start) : text.Substring(start, end - start);
        }
    }
}
