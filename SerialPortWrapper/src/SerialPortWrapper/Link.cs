namespace SerialPortWrapper
{
    /// <summary>
    /// Each call returns a new link instance.
    /// </summary>
    public static class Link
    {
        public static ILink SerialPort() => new SerialPortLink();

        public static ILink BlueTooth() => new BlueToothLink();
    }
}
