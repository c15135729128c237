/*
 * Groups the sync packets under an abstract base that adds no members and has no ProtoContract
 * attribute.
 */
namespace Beam.Common.Core.Commands.Sync
{
    public abstract class SynchronizationPacket : Packet
    {
    }
}
