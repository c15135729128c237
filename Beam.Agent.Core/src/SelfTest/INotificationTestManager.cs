using Beam.Common.Core.Sms;

namespace Beam.Agent.Core.SelfTest
{
    /// <summary>
    /// Receives callbacks from the test chain so the notification test items can be marked passed.
    /// </summary>
    public interface INotificationTestManager
    {
        /// <summary>
        /// One of the notify methods in Test chain
        /// </summary>
        void SmsReceiveNotification(string body);

        /// <summary>
        /// One of the notify methods in Test chain
        /// </summary>
        void SmsSentNotification();

        /// <summary>
        /// Send SMS result, if received Success it makes SmsRead test as passed
        /// In some cases SmsSentNotification or SmsReceiveNotification may be impossible (NetworkCommunicationException), 
        ///  but SmsRead still may work
        /// </summary>
        void SendSmsResult(SmsState result);
    }
}
