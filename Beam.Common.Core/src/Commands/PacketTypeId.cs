/*
 * Numbers that each packet's PacketType property reports. They are separate from the ProtoInclude
 * tags in Packet, which are what select the subclass when reading.
 */
namespace Beam.Common.Core.Commands
{
    public enum PacketTypeId
    {
        SendSmsCommand = 1,
        SendSmsResponse = 2,
        HandshakeCommand = 3,
        SmsReceivedRequest = 4,
        GetAllConvThreadsRequest = 5,
        GetAllConvThreadsResponse = 6,
        GetConversationRequest = 7,
        GetConversationResponse = 8,
        SyncRequest = 9,
        SyncConversationsResponse = 10,
        StartSyncResponse = 11,
        SmsStatusChangedRequest = 12,
        PingRequest = 13,
        PingResponse = 14,
        MmsContentDescriptionRequest = 15,
        MmsContentDescriptionResponse = 16,
        GetMmsContentPartRequest = 17,
        GetMmsContentPartResponse = 18,
    }
}
