/*
 * Event data for the outcome of sending or receiving one message. The short constructor sets only
 * direction and state, leaving PhoneNumber, MessageId and Body null and IsSms true. The long
 * constructor fills every property, with IsSms defaulting to true. Only IsReceived and IsSms can
 * change after construction.
 */
using Beam.Common.Core.Sms;
using System;

namespace Beam.Agent.Core.SmsHandler
{
    public class SmsResultEventArgs : EventArgs
    {
        public SmsResultEventArgs(bool isReceived, SmsState smsSentResult)
        {
            SmsSentResult = smsSentResult;
            IsReceived = isReceived;
            IsSms = true;
        }

        public SmsResultEventArgs(bool isReceived, SmsState smsSentResult, string phoneNumber, string msgId, string body, bool isSms = true) 
        {
            SmsSentResult = smsSentResult;
            PhoneNumber = phoneNumber;
            MessageId = msgId;
            Body = body;
            IsReceived = isReceived;
            IsSms = isSms;
        }

		public string PhoneNumber { get; }
		public string MessageId { get; }
		public string Body { get; }
        public bool IsReceived { get; set; }
		public bool IsSms { get; set; }
		public SmsState SmsSentResult { get; }
	}
}
