// Stand-in for the device (a vehicle tracker): the boot loader's YMODEM receive state.
using System.IO;

namespace DeviceSimulator
{
    public sealed class FirmwareReceiver
    {
        public MemoryStream Data { get; set; }

        public int Size { get; set; }

        public byte Next { get; set; }

        public int EndsOfTransmission { get; set; }

        public byte[] Image { get; set; }
    }
}
