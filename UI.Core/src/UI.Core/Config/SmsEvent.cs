namespace UI.Core.Config
{
    /// <summary>
    /// Data structure for SmsEvent node
    /// </summary>
    public sealed class SmsEvent
    {
        public SmsEvent(int smsEventId)
        {
            SmsEventId = smsEventId;
        }

        private int SmsEventId { get; set; }
    }
}
