/*
 * A ping packet with no fields of its own. Each new instance gets a fresh GUID as its CommandId,
 * and the static constructor prepares its protobuf serializer when the type is first used.
 */
using System;
using ProtoBuf;

namespace Beam.Common.Core.Commands.Connection
{
    [ProtoContract]
    public class PingRequest : Packet
    {
        static PingRequest()
        {
            Serializer.PrepareSerializer<PingRequest>();
        }

        public PingRequest()
        {
            this.CommandId = Guid.NewGuid().ToString();
        }

        public override int PacketType => (int)PacketTypeId.PingRequest;

        public override string PacketName => "Ping Request";
    }
}
