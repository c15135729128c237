using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Mms;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Core.SmsHandler
{
    /// <summary>
    /// Reads picture message rows, addresses, folders, times and content parts.
    /// </summary>
    public interface IMmsReader
    {
        PhoneSms ReadMmsId(IContentResolverCursor cursor, IConversationColumnNames columnNames);

        /// <summary>
        /// Read all pdu info(except type) from current cursor that represents PhoneSms item
        /// </summary>
        bool TryReadMmsData(IContentResolver contentRessolver, PhoneSms message);

        string GetMmsAddress(IContentResolver contentResolver, int mmsId, SmsType folder);

        SmsType GetMmsFolder(IContentResolver contentResolver, int mmsId);

        long GetMmsSendReceiveTime(IContentResolver contentResolver, PhoneSms message);

        bool ReadMmsFolder(IContentResolver contentRessolver, PhoneSms message);

        long GetNormalizedMmsTime(long time);

        /// <summary>
        /// Describes each content part so GetMmsContentPart can fetch one by id.
        /// </summary>
        List<MmsContentItem> GetMmsContentDescriptions(int messageId);

        Task<byte[]> GetMmsContentPart(int messageId, int partId, string contentType, CancellationToken token);
    }
}
