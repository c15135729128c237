using System.Collections.Generic;

namespace Beam.Agent.Core
{
    public interface IEmailClient
    {
        void RequestSendingEmail(string recipient, string subject, string body, List<string> attachments);
    }
}
