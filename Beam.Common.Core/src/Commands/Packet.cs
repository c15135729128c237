/*
 * Base of every wire packet: protobuf-net serializes packets through this type, and each
 * ProtoInclude tag picks the concrete subclass to create when reading. The three base fields
 * travel with every packet. PacketType and PacketName are computed and never sent.
 */
using Beam.Common.Core.Commands.Connection;
using Beam.Common.Core.Commands.Handshake;
using Beam.Common.Core.Commands.Mms;
using Beam.Common.Core.Commands.Sms;
using Beam.Common.Core.Commands.Sync;
using ProtoBuf;

namespace Beam.Common.Core.Commands
{
    /// <summary>
    /// The tags identify subclasses on the wire, so renumbering or reusing a tag breaks reading
    /// packets written with the old mapping.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(100, typeof(SendSmsRequest))]
    [ProtoInclude(101, typeof(SendSmsResponse))]
    [ProtoInclude(103, typeof(SmsReceivedRequest))]
    [ProtoInclude(102, typeof(HandshakeCommand))]
    [ProtoInclude(108, typeof(SyncRequest))]
    [ProtoInclude(109, typeof(SyncConversationResponse))]
    [ProtoInclude(110, typeof(StartSyncResponse))]
    [ProtoInclude(111, typeof(SmsStatusChangedRequest))]
    [ProtoInclude(112, typeof(PingRequest))]
    [ProtoInclude(113, typeof(PingResponse))]
    [ProtoInclude(114, typeof(GetMmsContentPartRequest))]
    [ProtoInclude(115, typeof(GetMmsContentPartResponse))]
    [ProtoInclude(116, typeof(MmsContentDescriptionRequest))]
    [ProtoInclude(117, typeof(MmsContentDescriptionResponse))]
    public abstract class Packet
    {
        [ProtoMember(1)]
        public string CommandId { get; protected set; }

        [ProtoMember(2)]
        public string RequestId { get; set; }

        /// <summary>
        /// ClientCommandHandlerBase reads this to send a packet to its no-permissions hook instead
        /// of OnExecute.
        /// </summary>
        [ProtoMember(3)]
        public bool NoPermissions { get; set; }

        public abstract int PacketType { get; }

        public virtual string PacketName => "Base packet type";

        static Packet()
        {
            Serializer.PrepareSerializer<Packet>();
        }
    }
}
