/*
 * Lists the content items that describe one MMS message, or sets OperationFailed. ContentList
 * starts null, and protobuf-net writes nothing for an empty list, so a receiver may see null.
 */
using System.Collections.Generic;
using Beam.Common.Core.Mms;
using ProtoBuf;

namespace Beam.Common.Core.Commands.Mms
{
    [ProtoContract]
    public class MmsContentDescriptionResponse : Packet
    {
        public override string PacketName => "MMS content description";

        public override int PacketType => (int)PacketTypeId.MmsContentDescriptionResponse;

        [ProtoMember(1)]
        public List<MmsContentItem> ContentList { get; set; }

        [ProtoMember(2)]
        public bool OperationFailed { get; set; }
    }
}
