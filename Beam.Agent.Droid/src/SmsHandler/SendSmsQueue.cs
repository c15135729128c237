/*
 * Pairs each outgoing message id with a TaskCompletionSource, so a sender can await the SmsState
 * that another caller reports later; one lock guards every dictionary access.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Beam.Agent.Core.SmsHandler;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Droid.SmsHandler
{
    public class SendSmsQueue : ISendingSmsStatusQueue
    {
        private readonly Dictionary<int, System.Tuple<TaskCompletionSource<SmsState>>> _messages = new Dictionary<int, System.Tuple<TaskCompletionSource<SmsState>>>();
        private readonly object _syncObj = new object();
        /// <summary>
        /// Dictionary.Add throws on a duplicate id, so an id must be resolved before it is put
        /// again.
        /// </summary>
        public Task<SmsState> Put(int messageId)
        {
            lock (_syncObj)
            {
                var state = new TaskCompletionSource<SmsState>();
                _messages.Add(messageId, new System.Tuple<TaskCompletionSource<SmsState>>(state));
                return state.Task;
            }
        }

        /// <summary>
        /// Unknown ids are ignored, and the entry is removed after completion so each id resolves
        /// once.
        /// </summary>
        public void SetResult(int messageId, SmsState state)
        {
            lock (_syncObj)
            {
                if (_messages.TryGetValue(messageId, out var smsStatus))
                {
                    var source = smsStatus.Item1;
                    source.TrySetResult(state);
                    _messages.Remove(messageId);
                }
            }
        }
    }
}
