using Beam.Common.Core.Sms;

namespace Beam.Agent.Core.SmsHandler
{
    public interface ISmsHelper
    {
        bool IsMms(IContentResolverCursor cursor, string mmsColumnsContentType);

        long GetSentReceivedDateInUnixTime(SmsType smsType, long date, long sentDate);
    }
}
