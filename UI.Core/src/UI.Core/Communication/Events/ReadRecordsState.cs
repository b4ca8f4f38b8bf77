/*
 * Record-reading stages, numbered implicitly 0 to 4 in the order declared.
 */
namespace UI.Core.Communication.Events
{
    public enum ReadRecordsState
    {
        Initializing,
        TotalRecordsCount,
        CorruptedRecordsCount,
        ValidRecordsCount,
        TransmittionEnd
    }
}
