/*
 * Asks for one part of an MMS message, named by message id, part id and content type. Each
 * instance gets a new GUID CommandId.
 */
using System;
using ProtoBuf;

namespace Beam.Common.Core.Commands.Mms
{
    [ProtoContract]
    public class GetMmsContentPartRequest : Packet
    {
        /// <summary>
        /// Gives zeros and an empty content type, plus a fresh CommandId that is replaced when a
        /// CommandId is read from the wire.
        /// </summary>
        public GetMmsContentPartRequest()
            : this(0, 0, string.Empty)
        {
        }

        public GetMmsContentPartRequest(int messageId, int partId, string contentType)
        {
            this.MessageId = messageId;
            this.PartId = partId;
            this.ContentType = contentType;
            this.CommandId = Guid.NewGuid().ToString();
        }

        public override string PacketName => "Get MMS content part";

        public override int PacketType => (int)PacketTypeId.GetMmsContentPartRequest;

        [ProtoMember(1)]
        public int MessageId { get; set; }

        [ProtoMember(2)]
        public int PartId { get; set; }

        [ProtoMember(3)]
        public string ContentType { get; set; }
    }
}
