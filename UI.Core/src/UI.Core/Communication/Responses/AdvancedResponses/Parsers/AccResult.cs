/*
 * Groups one block's samples with the block's start time as a UTC DateTime; the sample list is the
 * parser's own list, kept by reference.
 */
using System;
using System.Collections.Generic;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    // Samples from DateTime on, one per 40 ms.
    public sealed class AccResult
    {
        public AccResult(DateTime dateTime, List<AccCoordinate> accCoordinates)
        {
            DateTime = dateTime;
            AccCoordinates = accCoordinates;
        }

        public DateTime DateTime { get; }

        public List<AccCoordinate> AccCoordinates { get; }
    }
}
