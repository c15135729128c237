using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Core.SmsHandler
{
    /// <summary>
    /// Source of conversation data for sync responses; a null result is treated by the handler as a
    /// failed read.
    /// </summary>
    public interface ISyncManager
    {
        Task<List<ConversationDescription>> GetConversations();

        /// <summary>
        /// lastSyncDate may be null; the tuple pairs the conversation details with its messages.
        /// </summary>
        Task<Tuple<ConversationThread, List<PhoneSms>>> GetConversation(int conversationId, DateTime? lastSyncDate);
    }
}
