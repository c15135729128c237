/*
 * Possible SMS outcomes: sent or received, several failure kinds, unknown, and not found.
 */
namespace Beam.Common.Core.Sms
{
    public enum SmsState
    {
        Sent,
        GenericFailure,
        NoService,
        NullPdu,
        RadioOff,
        Received,
        Exception,
        Unknown,
        NotFound,
    }
}
