/*
 * Mutable settings pair of a file path and an IMEI string, both null until set.
 */
namespace UI.Core.Communication
{
    public sealed class FirmwareConfiguration
    {
        public string FilePath { get; set; }

        public string IMEI { get; set; }
    }
}
