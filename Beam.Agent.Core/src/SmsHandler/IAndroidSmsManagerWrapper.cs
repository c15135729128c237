using System.Threading.Tasks;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Core.SmsHandler
{
    public interface IAndroidSmsManagerWrapper
    {
        Task<SmsState> SendTextMessage(string phoneNumber, string body, int messageId);
    }
}
