namespace Beam.Agent.Core.SmsHandler
{
    /// <summary>
    /// PDU address header field values used to tell recipient from sender addresses.
    /// </summary>
    public enum PduHeaders
    {
        To = 0x97,
        From = 0x89
    }
}
