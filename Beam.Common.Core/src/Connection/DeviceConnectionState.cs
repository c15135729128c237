/*
 * The connection states a device can be in. Disconnected is first, so it is the value 0 that any
 * unset field of this type holds.
 */
namespace Beam.Common.Core.Connection
{
    public enum DeviceConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        LostConnection,
        Reconnecting,
        ReconnectionFailed,
        ConnectableDiscoverable,
        ConnectableNotDiscoverable,
        Disconnecting,
        Off,
        Pairing,
        Aborting
    }
}
