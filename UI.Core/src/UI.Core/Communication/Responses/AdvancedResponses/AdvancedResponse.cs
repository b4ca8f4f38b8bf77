/*
 * Wraps a checked answer frame and exposes its parts: the first byte as ProtocolId, the payload as
 * the bytes after the 12-byte header, and a decoder over that payload.
 */
using System.Linq;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    // An advanced answer frame (layout: Commands.AdvancedCommands.AdvancedCommand), already checked by ToAdvancedResponse.
    public sealed class AdvancedResponse
    {
        public AdvancedResponse(Response response)
        {
            Response = response;
            // Payload length comes from the two bytes at offset 10. A 17-byte frame with length 3
            // gives payload bytes 12 to 14, leaving the 2 CRC bytes out.
            PayloadBytes = response.Data.Skip(12).Take(EndianBitConverter.ToUInt16(response.Data, 10)).ToArray();
            Value = new AdvancedResponseValue(PayloadBytes);
        }

        public Response Response { get; }

        public byte ProtocolId => Response.Data[0];

        public byte[] PayloadBytes { get; }

        public int PayloadLength => PayloadBytes.Length;

        public AdvancedResponseValue Value { get; }
    }
}
