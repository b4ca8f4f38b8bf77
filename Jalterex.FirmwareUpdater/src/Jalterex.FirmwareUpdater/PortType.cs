namespace Jalterex.FirmwareUpdater
{
    /// <summary>
    /// Chooses which IPort implementation Create builds.
    /// </summary>
    public enum PortType
    {
        COM,
        BlueTooth,
    }
}
