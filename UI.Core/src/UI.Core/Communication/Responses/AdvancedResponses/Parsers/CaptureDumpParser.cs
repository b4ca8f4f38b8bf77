using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalterex.Functional;
using UI.Core.Communication.Models.FileManagement;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    // Dump list answers: their payloads joined are ASCII lines ('\n'): the root directory (ending in '/'), then one file name a line.
    public sealed class CaptureDumpParser
    {
        private readonly List<AdvancedResponse> _responses;

        public CaptureDumpParser(List<AdvancedResponse> responses) => _responses = responses;

        public Result<FileDumpStructure> GetValue()
        {
            // Payloads are joined before decoding so a line split across answers comes back whole;
            // both CR and LF end lines and blank lines are dropped.
            var lines = Encoding.ASCII.GetString(_responses.SelectMany(r => r.PayloadBytes).ToArray())
                .Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            // A list holding only the root gives an empty file list, not a failure.
            return lines.Length == 0
                ? Result.Fail<FileDumpStructure>("Device sent no dump file list")
                : Result.Ok(new FileDumpStructure(lines[0], lines.Skip(1).ToList()));
        }
    }
}
