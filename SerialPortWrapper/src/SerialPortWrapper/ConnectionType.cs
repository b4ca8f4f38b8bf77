namespace SerialPortWrapper
{
    /// <summary>
    /// Transport of a link. Link has one factory for each member.
    /// </summary>
    public enum ConnectionType
    {
        Serial,
        Bluetooth
    }
}
