/*
 * Read-only device facts: name, address and the HasTelephonyService and HasBeam flags.
 */
namespace Beam.Common.Core.Connection
{
    public interface IDeviceInformation
    {
        string Name { get; }

        string Address { get; }

        bool HasTelephonyService { get; }

        bool HasBeam { get; }
    }
}
