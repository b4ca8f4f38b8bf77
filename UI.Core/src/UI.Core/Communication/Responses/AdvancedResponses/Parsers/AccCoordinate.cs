/*
 * One accelerometer sample as three signed 16-bit axes, filled by AccResultParser in X, Y, Z
 * order.
 */
namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    public sealed class AccCoordinate
    {
        public AccCoordinate(short x, short y, short z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public short X { get; }

        public short Y { get; }

        public short Z { get; }
    }
}
