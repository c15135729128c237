using System;
using Beam.Agent.Core.SelfTest;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Core.SmsHandler
{
    /// <summary>
    /// Raises events when a text message is sent or received.
    /// </summary>
    public interface ISmsNotifier
    {
        event EventHandler<SmsResultEventArgs> SmsSent;

        event EventHandler<SmsResultEventArgs> SmsReceived;

        void TryRegister();

        void UnRegister();

        void Init(INotificationTestManager notificationTestManager);
    }
}
