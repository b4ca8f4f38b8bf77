namespace SerialPortWrapper
{
    /// <summary>
    /// Raw bytes written unchanged by BlueToothWriter.WriteAsync.
    /// </summary>
    public interface ICommand
    {
        byte[] Bytes { get; }
    }
}
