using System;
using System.Threading.Tasks;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Connection.Bluetooth.Fake;

namespace Beam.Common.Droid.Connection.Bluetooth.Fake
{
    public class FakeBluetoothAdapterWrapper : IBluetoothAdapterWrapper, IFakeBluetoothAdapter
    {
        /// <summary>
        /// Both events start with an empty handler, so they can be invoked without a null check.
        /// </summary>
        public event Action VisibilityChanged = () => { };
        public event Action BluetoothStatusChanged = () => { };

        public FakeBluetoothAdapterWrapper()
        {
            _serverSocket = new FakeBluetoothServerSocket();
            _visibilityState = BluetoothVisibilityState.Connectable;
        }

        /// <summary>
        /// Discoverable counts as enabled here; only None means disabled.
        /// </summary>
        public bool IsEnabled => VisibilityState != BluetoothVisibilityState.None;

        public bool HasAdapter => true;

        public BluetoothVisibilityState VisibilityState
        {
            get => _visibilityState;
            // Every assignment raises both events, even when the value does not change.
            private set
            {
                _visibilityState = value;
                VisibilityChanged();
                BluetoothStatusChanged();
            }
        }

        public bool IsDiscovering => false;

        public string Name => "Fake Device";

        public string Address => "Fake Address";

        public void EnableBluetooth()
        {
            VisibilityState = BluetoothVisibilityState.Connectable;
        }

        public void DisableBluetooth()
        {
            VisibilityState = BluetoothVisibilityState.None;
        }

        /// <summary>
        /// The timeout is ignored. After four seconds the pending AcceptAsync on the shared socket
        /// completes with a fake socket.
        /// </summary>
        public void EnableVisibility(int visibilityTimeout)
        {
            VisibilityState = BluetoothVisibilityState.ConnectableDiscoverable;
            Task.Delay(4000).ContinueWith(t => _serverSocket.CompleteIncomingConnection());
        }

        public void StartDiscovery()
        {
        }

        public void CancelDiscovery()
        {
        }

        public void WaitForDiscoveryFinish()
        {
        }

        /// <summary>
        /// Name and uuid are ignored; every caller gets the same socket instance, so the delayed
        /// completion from EnableVisibility reaches whoever is listening.
        /// </summary>
        public IBluetoothServerSocket ListenUsingRfcommWithServiceRecord(string name, string uuid)
        {
            return _serverSocket;
        }

        private readonly FakeBluetoothServerSocket _serverSocket;

        private BluetoothVisibilityState _visibilityState;
    }
}
