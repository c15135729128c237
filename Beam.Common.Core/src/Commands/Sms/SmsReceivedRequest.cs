/*
 * Tells the other side that an SMS arrived, with its body, the phone number and a string
 * MessageId. It sets no CommandId, so that field stays null unless read from the wire.
 */
using ProtoBuf;

namespace Beam.Common.Core.Commands.Sms
{
    [ProtoContract]
    public class SmsReceivedRequest : Packet
    {
        static SmsReceivedRequest()
        {
            Serializer.PrepareSerializer<SmsReceivedRequest>();
        }

        public override int PacketType => (int)PacketTypeId.SmsReceivedRequest;

        public override string PacketName => "Sms Received";

        [ProtoMember(1)]
        public string MessageId { get; set; }

        [ProtoMember(2)]
        public string Body { get; set; }

        [ProtoMember(3)]
        public string PhoneNumber { get; set; }
    }
}
