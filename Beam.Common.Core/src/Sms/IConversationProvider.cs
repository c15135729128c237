/*
 * Fetches a thread's SMS messages, given a thread id and an optional last sync date.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Beam.Common.Core.Sms
{
    public interface IConversationProvider
    {
        Task<List<PhoneSms>> GetConversation(int threadId, System.DateTime? lastSyncDate);
    }
}
