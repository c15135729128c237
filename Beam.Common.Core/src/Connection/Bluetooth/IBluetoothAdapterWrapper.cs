/*
 * Wraps a local Bluetooth adapter, covering its name, address, enabled, adapter-present,
 * visibility and discovering state, calls that switch the radio, visibility and discovery, and
 * listening for incoming RFCOMM connections.
 */
namespace Beam.Common.Core.Connection.Bluetooth
{
    public interface IBluetoothAdapterWrapper
    {
        #region Properties

        string Name { get; }

        string Address { get; }

        bool IsEnabled { get; }

        bool HasAdapter { get; }

        BluetoothVisibilityState VisibilityState { get; }

        bool IsDiscovering { get; }

        #endregion

        #region Method

        void EnableBluetooth();

        void DisableBluetooth();

        /// <summary>
        /// The timeout is in whatever unit the implementing platform uses.
        /// </summary>
        void EnableVisibility(int visibilityTimeout);

        void StartDiscovery();

        void CancelDiscovery();

        /// <summary>
        /// Returns a server socket whose AcceptAsync yields connected IBluetoothSocket instances.
        /// </summary>
        IBluetoothServerSocket ListenUsingRfcommWithServiceRecord(string name, string uuid);

        #endregion

    }
}
