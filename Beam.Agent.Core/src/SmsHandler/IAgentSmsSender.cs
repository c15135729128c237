using System.Threading.Tasks;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Core.SmsHandler
{
    /// <summary>
    /// Ordinary implementation contains object responsible for sending short messages via android (SmsManager.SendTextMessage).
    /// There are several ways for sending sms due to android versions supporting.
    /// AgentSmsSender class hides implementation details behind a factory method.
    /// </summary>
    public interface IAgentSmsSender
    {
        Task<SendSmsResult> SendSms(string phoneNumber, string body, int messageId);
    }
}
