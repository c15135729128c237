/*
 * Answers a content-part request with the part's bytes and content type, or with OperationFailed
 * set. It has no constructor, so CommandId stays null unless it is read from the wire.
 */
using ProtoBuf;

namespace Beam.Common.Core.Commands.Mms
{
    [ProtoContract]
    public class GetMmsContentPartResponse : Packet
    {
        public override string PacketName => "MMS content part";

        public override int PacketType => (int)PacketTypeId.GetMmsContentPartResponse;

        [ProtoMember(1)]
        public bool OperationFailed { get; set; }

        [ProtoMember(2)]
        public string ContentType { get; set; }

        [ProtoMember(3)]
        public byte[] Content { get; set; }
    }
}
