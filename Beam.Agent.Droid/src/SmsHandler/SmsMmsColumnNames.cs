/*
 * Supplies fixed Android SMS and MMS provider column names, plus a newest-first sort order, to
 * code that works through ISmsMmsColumnNames.
 */
using Beam.Agent.Core.SmsHandler;

namespace Beam.Agent.Droid.SmsHandler
{
    public class SmsMmsColumnNames : ISmsMmsColumnNames
    {
        public string DefaultSortOrder => "date DESC";

        public string BaseMmsColumnId => "_id";

        /// <summary>
        /// "ct_t" is the message-level content type, distinct from the part-level "ct" below.
        /// </summary>
        public string BaseMmsColumnContentType =>  "ct_t";

        public string MmsAddrMsgId => "msg_id";

        public string MmsAddrAddress => "address";

        public string MmsPartContentType => "ct";

        public string MmsPartData => "_data";

        public string MmsPartText => "text";

        public string TextBasedSmsColumnsThreadId => "thread_id";

        public string TextBasedSmsColumnsDateSent => "date_sent";

        public string TextBasedSmsColumnsRead => "read";

        public string TextBasedSmsColumnsType => "type";
    }
}
