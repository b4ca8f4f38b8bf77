/*
 * Holds the carriage-return byte, 0x0D, as a named constant.
 */
namespace UI.Core.Helpers
{
    public static class AsciiCharacter
    {
        public const byte CarriageReturn = 0x0D;
    }
}
