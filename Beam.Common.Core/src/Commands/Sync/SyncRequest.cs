/*
 * Asks for synchronization: with no ConversationId it is the initial request, otherwise it names
 * one conversation. An optional LastSyncDate travels with it.
 */
using System;
using ProtoBuf;

namespace Beam.Common.Core.Commands.Sync
{
    [ProtoContract]
    public class SyncRequest : SynchronizationPacket
    {
        static SyncRequest()
        {
            Serializer.PrepareSerializer<SyncRequest>();
        }

        public SyncRequest()
        {
            this.CommandId = Guid.NewGuid().ToString();
            this.ConversationId = null;
            this.LastSyncDate = null;
        }

        public override int PacketType => (int)PacketTypeId.SyncRequest;

        public override string PacketName => "Request synchronization or request conversation by Id";

        [ProtoMember(1)]
        public int? ConversationId { get; set; }

        [ProtoMember(2)]
        public DateTime? LastSyncDate { get; set; }

        /// <summary>
        /// True for a fresh instance, since the constructor leaves ConversationId null.
        /// </summary>
        public bool IsInitialRequest => !this.ConversationId.HasValue;
    }
}
