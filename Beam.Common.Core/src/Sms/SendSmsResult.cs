/*
 * Immutable pair of a phone number and its SmsState, set once by the constructor.
 */
namespace Beam.Common.Core.Sms
{
	public class SendSmsResult
	{
		public SendSmsResult(string phoneNumber, SmsState state)
		{
			PhoneNumber = phoneNumber;
			State = state;
		}

		public string PhoneNumber { get; private set; }

		public SmsState State { get; private set; }
	}
}
