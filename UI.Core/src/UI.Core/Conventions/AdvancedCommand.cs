namespace UI.Core.Conventions
{
    /// <summary>
    /// GetAmdProperties(3, 1) gives the bytes {3, 1}, which AmdPageResponse expects back as group
    /// id and page index.
    /// </summary>
    public static class AdvancedCommand
    {
        // Payload of the advanced command that reads page `index` of parameter group `id` (see Helpers.Amd).
        public static byte[] GetAmdProperties(byte id, byte index) => new[] { id, index };
    }
}
