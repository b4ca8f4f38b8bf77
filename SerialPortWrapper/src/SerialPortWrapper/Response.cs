using System.Text;

namespace SerialPortWrapper
{
    public class Response
    {
        public Response(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }

        public string Text => Encoding.ASCII.GetString(Data);

        /// <summary>The response id of a framed answer: the 2 bytes after the protocol and request ids.</summary>
        public ushort RealId => Data.Length >= 10 ? EndianBitConverter.ToUInt16(Data, 8) : (ushort)0;
    }
}
