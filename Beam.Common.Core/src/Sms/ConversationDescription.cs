/*
 * Protobuf-net contract that describes a conversation by id, phone number and the time stamp of
 * its last message. The static constructor prepares its serializer.
 */
using ProtoBuf;

namespace Beam.Common.Core.Sms
{
	[ProtoContract]
	public class ConversationDescription
	{
		static ConversationDescription()
		{
			Serializer.PrepareSerializer<ConversationDescription>();
		}

		[ProtoMember(1)]
		public int Id { get; set; }

		[ProtoMember(2)]
		public long LastMessageDateUnixTicks { get; set; }

		[ProtoMember(3)]
		public string PhoneNumber { get; set; }
	}
}
