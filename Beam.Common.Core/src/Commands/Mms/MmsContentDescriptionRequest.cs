/*
 * Asks for the content items of one MMS message by its id. Each instance carries a fresh GUID
 * CommandId.
 */
using System;
using ProtoBuf;

namespace Beam.Common.Core.Commands.Mms
{
    [ProtoContract]
    public class MmsContentDescriptionRequest : Packet
    {
        /// <summary>
        /// Built without arguments, the message id is 0 until a sent value is read in.
        /// </summary>
        public MmsContentDescriptionRequest()
            : this(0)
        {
        }

        public MmsContentDescriptionRequest(int messageId)
        {
            this.CommandId = Guid.NewGuid().ToString();
            this.MessageId = messageId;
        }

        public override string PacketName => "Get MMS content description";

        public override int PacketType => (int)PacketTypeId.MmsContentDescriptionRequest;

        [ProtoMember(1)]
        public int MessageId { get; set; }
    }
}
