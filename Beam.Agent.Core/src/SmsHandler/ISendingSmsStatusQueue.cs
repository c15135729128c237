using System.Threading.Tasks;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Core.SmsHandler
{
    /// <summary>
    /// Put returns a task that completes when SetResult is called for the same message id.
    /// </summary>
    public interface ISendingSmsStatusQueue
    {
        Task<SmsState> Put(int messageId);

        void SetResult(int messageId, SmsState state);
    }
}
