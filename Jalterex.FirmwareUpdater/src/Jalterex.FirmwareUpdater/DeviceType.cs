namespace Jalterex.FirmwareUpdater
{
    /// <summary>
    /// Unknown is the value a port holds until a detected type is set.
    /// </summary>
    public enum DeviceType
    {
        Unknown,
        FM,
        FMB,
        AT,
        TM,
        TSM,
    }
}
