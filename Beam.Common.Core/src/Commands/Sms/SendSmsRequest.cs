/*
 * Asks for one SMS to be sent, with a message id, a recipient and a body. Each instance gets a
 * fresh GUID CommandId.
 */
using System;
using ProtoBuf;

namespace Beam.Common.Core.Commands.Sms
{
    [ProtoContract]
    public class SendSmsRequest : Packet
    {
        static SendSmsRequest()
        {
            Serializer.PrepareSerializer<SendSmsRequest>();
        }

        /// <summary>
        /// Built without arguments, recipient and body are empty strings instead of null.
        /// </summary>
        public SendSmsRequest()
        {
            this.Recipient = string.Empty;
            this.Body = string.Empty;
            this.CommandId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Values are stored as given, null included.
        /// </summary>
        public SendSmsRequest(int messageId, string recipient, string smsBody)
        {
            this.MessageId = messageId;
            this.Recipient = recipient;
            this.Body = smsBody;
            this.CommandId = Guid.NewGuid().ToString();
        }

        public override string PacketName => "Send Sms";

        public override int PacketType => (int)PacketTypeId.SendSmsCommand;

        [ProtoMember(1)]
        public int MessageId { get; set; }

        [ProtoMember(2)]
        public string Recipient { get; set; }

        [ProtoMember(3)]
        public string Body { get; set; }
    }
}
