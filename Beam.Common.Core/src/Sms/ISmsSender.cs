/*
 * Sends an SMS body to a phone number under a message id, cancellable, returning an SmsState.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Beam.Common.Core.Sms
{
    public interface ISmsSender
    {
        #region Methods

        Task<SmsState> SendSmsAsync(int messageId, string phonenumber, string smsBody, CancellationToken token);

        #endregion
    }
}
