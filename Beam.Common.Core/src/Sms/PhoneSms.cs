/*
 * Protobuf-net contract for one SMS or MMS message, holding phone number, body, time stamp, folder
 * and delivery status. IsMms tells the two kinds apart.
 */
using ProtoBuf;

namespace Beam.Common.Core.Sms
{
	[ProtoContract]
	public class PhoneSms
	{
		static PhoneSms()
		{
			Serializer.PrepareSerializer<PhoneSms>();
		}

		// For Sms

		[ProtoMember(1)]
		public int Id { get; set; }

		[ProtoMember(2)]
		public string PhoneNumber { get; set; }

		[ProtoMember(3)]
		public string Body { get; set; }

		[ProtoMember(4)]
		public long SentReceiveDateUnixTicks { get; set; }

		[ProtoMember(5)]
		public bool IsNew { get; set; }

		/// <summary>
		/// Folder reuses SmsType, the same enum ConversationThread stores as Type.
		/// </summary>
		[ProtoMember(6)]
		public SmsType Folder { get; set; }

		[ProtoMember(7)]
		public int DeliveryStatus { get; set; }

		[ProtoMember(8)]
		public bool IsMms { get; set; }

		[ProtoMember(9)]
		public string Subject { get; set; }
	}
}
