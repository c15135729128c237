/*
 * Returns conversation descriptions for a sync, with an OperationFailed flag. The constructor sets
 * the flag to false, Conversations starts null, and CommandId is left unset.
 */
using System.Collections.Generic;
using Beam.Common.Core.Sms;
using ProtoBuf;

namespace Beam.Common.Core.Commands.Sync
{
    [ProtoContract]
    public class StartSyncResponse : SynchronizationPacket
    {
        static StartSyncResponse()
        {
            Serializer.PrepareSerializer<StartSyncResponse>();
        }

        public StartSyncResponse()
        {
            this.OperationFailed = false;
        }

        public override int PacketType => (int)PacketTypeId.StartSyncResponse;

        public override string PacketName => "Synchronization response with list of Conversations";

        [ProtoMember(1)]
        public List<ConversationDescription> Conversations { get; set; }

        [ProtoMember(2)]
        public bool OperationFailed { get; set; }
    }
}
