/*
 * Reports a send result as an integer SendState and a phone number, copied from a SendSmsResult.
 * PacketName falls back to the base text.
 */
using Beam.Common.Core.Sms;
using ProtoBuf;

namespace Beam.Common.Core.Commands.Sms
{
    [ProtoContract]
    public class SendSmsResponse : Packet
    {
        static SendSmsResponse()
        {
            Serializer.PrepareSerializer<SendSmsResponse>();
        }

        public SendSmsResponse()
        {
            // IsRequired makes protobuf-net always write SendState. A sent 0 therefore reaches the
            // receiver, and this default of 1 is not used in its place.
            this.SendState = 1;
            this.PhoneNumber = string.Empty;
        }

        public SendSmsResponse(SendSmsResult smsResult)
        {
            this.SendState = (int)smsResult.State;
            this.PhoneNumber = smsResult.PhoneNumber;
        }

        public override int PacketType => (int)PacketTypeId.SendSmsResponse;

        [ProtoMember(1)]
        public int MessageId { get; set; }

        [ProtoMember(2, IsRequired = true)]
        public int SendState { get; set; }

        [ProtoMember(3)]
        public string PhoneNumber { get; set; }
    }
}
