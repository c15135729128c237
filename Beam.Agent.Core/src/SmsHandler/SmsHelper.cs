/*
 * Reads message details from a content-resolver cursor. It tells MMS rows apart by their
 * content-type column and chooses which of a message's two time stamps to use.
 */
using Beam.Common.Core.Sms;

namespace Beam.Agent.Core.SmsHandler
{
    public class SmsHelper : ISmsHelper
    {
        public const string MmsContentType = "application/vnd.wap.multipart.related";
        private const long MinimumValidDateInUnixTime = 315532800000L;

        public bool IsMms(IContentResolverCursor cursor, string mmsColumnsContentType)
        {
            var contentTypeIndex = cursor.GetColumnIndex(mmsColumnsContentType);
            // If the column index is negative, GetStringEx returns null and the row is not counted
            // as MMS.
            var value = cursor.GetStringEx(contentTypeIndex);

            return value == MmsContentType;
        }

        public long GetSentReceivedDateInUnixTime(SmsType smsType, long date, long sentDate)
        {
            // Sent messages use sentDate only when it is at least MinimumValidDateInUnixTime. A
            // received message, or a sent one with sentDate 0, falls back to date.
            if (smsType == SmsType.Sent && sentDate >= MinimumValidDateInUnixTime)
            {
                return sentDate;
            }

            return date;
        }
    }
}
