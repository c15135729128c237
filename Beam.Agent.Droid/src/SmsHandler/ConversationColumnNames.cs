/*
 * Supplies the Android Telephony provider's column names for SMS and MMS rows, such as "_id",
 * "address" and "ct_t", so shared code can name columns without Android constants.
 */
using Beam.Agent.Core.SmsHandler;

namespace Beam.Agent.Droid.SmsHandler
{
    public class ConversationColumnNames : IConversationColumnNames
    {
        public string Id => "_id";
        public string Address => "address";
        public string Body => "body";
        public string Date => "date";
        public string DateSent => "date_sent";
        public string Read => "read";
        public string Type => "type";
        public string BaseMmsColumnContentType => "ct_t";
        public string Subject => "sub"; 
    }
}
