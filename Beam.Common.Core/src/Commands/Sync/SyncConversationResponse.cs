/*
 * Carries one conversation thread and its list of SMS messages as a sync reply, plus an
 * OperationFailed flag. It has no constructor, so CommandId and both members stay null unless read
 * from the wire.
 */
using System.Collections.Generic;
using Beam.Common.Core.Sms;
using ProtoBuf;

namespace Beam.Common.Core.Commands.Sync
{
    [ProtoContract]
    public class SyncConversationResponse : SynchronizationPacket
    {
        static SyncConversationResponse()
        {
            Serializer.PrepareSerializer<SyncConversationResponse>();
        }

        public override int PacketType => (int)PacketTypeId.SyncConversationsResponse;

        public override string PacketName => "Synchronization response with a remaining part of messages";

        [ProtoMember(1)]
        public ConversationThread Conversation { get; set; }

        [ProtoMember(2)]
        public List<PhoneSms> Messages { get; set; }

        [ProtoMember(3)]
        public bool OperationFailed { get; set; }
    }
}
