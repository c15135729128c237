/*
 * The reply to a ping, with no fields of its own. Every new instance receives a new GUID
 * CommandId, and the static constructor prepares the protobuf serializer on the type's first use.
 */
using System;
using ProtoBuf;

namespace Beam.Common.Core.Commands.Connection
{
    [ProtoContract]
    public class PingResponse : Packet
    {
        static PingResponse()
        {
            Serializer.PrepareSerializer<PingResponse>();
        }

        public PingResponse()
        {
            this.CommandId = Guid.NewGuid().ToString();
        }

        public override int PacketType => (int)PacketTypeId.PingResponse;

        public override string PacketName => "Ping Response";
    }
}
