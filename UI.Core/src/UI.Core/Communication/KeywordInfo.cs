/*
 * Turns a textual keyword answer into two flags, or into a failed Result when the device refuses
 * or the answer is malformed.
 */
using Jalterex.Functional;
using SerialPortWrapper;
using UI.Core.Communication.Responses;

namespace UI.Core.Communication
{
    // Answer to the keyword commands: "<KEYWORD>:<set 0|1>,<unlocked 0|1>\r", or "<KEYWORD_ERROR>:<reason>\r" when the device refuses.
    public sealed class KeywordInfo
    {
        public KeywordInfo(bool keywordSet, bool unlocked)
        {
            KeywordSet = keywordSet;
            Unlocked = unlocked;
        }

        public bool KeywordSet { get; }

        public bool Unlocked { get; }

        public static Result<KeywordInfo> Parse(Response response)
        {
            var fields = TextResponse.Payload(response, "KEYWORD")?.Split(',');
            // The refusal is checked first, so an answer yielding both payloads fails with the
            // refusal. Fields need at least two entries and extras are ignored. Only the exact
            // text "1" counts as true, so "1,0" gives keyword set and Unlocked false, while "1"
            // alone fails.
            var refusal = TextResponse.Payload(response, "KEYWORD_ERROR");
            return refusal != null ? Result.Fail<KeywordInfo>($"Device refused: {refusal}")
                : fields == null || fields.Length < 2
                ? Result.Fail<KeywordInfo>("Invalid keyword answer")
                : Result.Ok(new KeywordInfo(fields[0] == "1", fields[1] == "1"));
        }

        public override string ToString() => $"keyword set: {KeywordSet}, unlocked: {Unlocked}";
    }
}
