using System;

namespace Jalterex.FirmwareUpdater
{
    /// <summary>
    /// Carries only a fixed message, with no inner exception or stage detail.
    /// </summary>
    public sealed class FlashOperationFailedException : Exception
    {
        public FlashOperationFailedException() : base("The firmware could not be flashed.") { }
    }
}
