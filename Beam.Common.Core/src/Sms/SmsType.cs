namespace Beam.Common.Core.Sms
{
    /// <summary>
    /// The types of sms there exist in the content provider
    /// </summary>
    public enum SmsType
    {
        /// <summary>
        /// Numbers match the platform's message box codes; All = 0 is a query value, not a stored
        /// type.
        /// </summary>
        Unknown = -1,
        All = 0,
        Inbox = 1,
        Sent = 2,
        Draft = 3,
        Outbox = 4,
        Failed = 5,
        Queued = 6
    }
}
