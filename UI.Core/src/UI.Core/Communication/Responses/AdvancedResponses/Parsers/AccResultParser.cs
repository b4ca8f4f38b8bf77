/*
 * Parses every collected AccReport payload, in list order, into AccResult blocks, one per
 * time-and-count header, and returns them in a single list. A truncated block anywhere fails the
 * whole result, discarding blocks already parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalterex.Functional;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    // AccReport data answers: blocks [UTC unix time 4: BE][sample count 2: BE] then per sample [X 2][Y 2][Z 2] (BE signed), 25 samples a second.
    public sealed class AccResultParser
    {
        private readonly List<AdvancedResponse> _responses;

        public AccResultParser(List<AdvancedResponse> responses) => _responses = responses;

        public Result<List<AccResult>> GetValue()
        {
            var results = new List<AccResult>();
            foreach (var payload in _responses.Select(r => r.PayloadBytes))
            {
                // A block needs its 6-byte header; fewer leftover bytes end this payload without
                // error.
                for (int offset = 0; offset + 6 <= payload.Length;)
                {
                    int count = EndianBitConverter.ToUInt16(payload, offset + 4);
                    // Checked before any sample is read: with count 2 the block needs 6 + 2 * 6 =
                    // 18 bytes from offset.
                    if (offset + 6 + count * 6 > payload.Length)
                        return Result.Fail<List<AccResult>>("Truncated accelerometer data");

                    // FromUnixTimeSeconds gives an offset time, and UtcDateTime returns it with
                    // DateTimeKind.Utc.
                    var time = DateTimeOffset.FromUnixTimeSeconds(EndianBitConverter.ToUInt32(payload, offset)).UtcDateTime;
                    offset += 6;
                    var samples = new List<AccCoordinate>();
                    // offset advances 6 per sample, so after the loop it points at the next block
                    // header.
                    for (int i = 0; i < count; i++, offset += 6)
                        samples.Add(new AccCoordinate(EndianBitConverter.ToInt16(payload, offset), EndianBitConverter.ToInt16(payload, offset + 2), EndianBitConverter.ToInt16(payload, offset + 4)));
                    results.Add(new AccResult(time, samples));
                }
            }

            // A block with count 0 still adds an AccResult with no samples, so only input without
            // a single complete header fails here.
            return results.Count > 0 ? Result.Ok(results) : Result.Fail<List<AccResult>>("No accelerometer data");
        }
    }
}
