/*
 * Reports a changed send status for the message with the given Id, in the same SendState and
 * PhoneNumber shape as SendSmsResponse.
 */
using ProtoBuf;

namespace Beam.Common.Core.Commands.Sms
{
    [ProtoContract]
    public class SmsStatusChangedRequest : Packet
    {
        static SmsStatusChangedRequest()
        {
            Serializer.PrepareSerializer<SmsStatusChangedRequest>();
        }

        /// <summary>
        /// Because field 2 is required, a sent state of 0 is always written and is never replaced
        /// by this default of 1 on reading.
        /// </summary>
        public SmsStatusChangedRequest()
        {
            this.SendState = 1;
            this.PhoneNumber = string.Empty;
        }

        public override int PacketType => (int)PacketTypeId.SmsStatusChangedRequest;

        [ProtoMember(1)]
        public int Id { get; set; }

        [ProtoMember(2, IsRequired = true)]
        public int SendState { get; set; }

        [ProtoMember(3)]
        public string PhoneNumber { get; set; }
    }
}
