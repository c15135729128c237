/*
 * Two message kinds: SMS and MMS.
 */
namespace Beam.Common.Core.Sms
{
    public enum MessageType
    {
        Sms, 
        Mms
    }

}
