/*
 * Handler signature taking a sender object and ReadRecordsEventArgs, matching the usual event
 * pattern.
 */
namespace UI.Core.Communication.Events
{
    public delegate void ReadRecordsEventHandler(object sender, ReadRecordsEventArgs e);
}
