/*
 * Adapts an Android BluetoothAdapter to the shared adapter interface. Most members pass straight
 * through to the adapter. The visibility request is instead sent as a system intent from the
 * activity supplied by the activity provider. Listening sockets are returned wrapped in the shared
 * socket interface.
 */
using Android.Bluetooth;
using Android.Content;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Logs;
using Beam.Common.Droid.Model;

namespace Beam.Common.Droid.Connection.Bluetooth
{
    public class BluetoothAdapterWrapper : IBluetoothAdapterWrapper
    {
        /// <summary>
        /// May be null on a device with no Bluetooth, which is what HasAdapter reports. Every
        /// member except HasAdapter and EnableVisibility dereferences it, so callers are expected
        /// to check HasAdapter first.
        /// </summary>
        private readonly BluetoothAdapter _bluetoothAdapter;
        private readonly IActivityProvider _activityProvider;

        public BluetoothAdapterWrapper(BluetoothAdapter bluetoothAdapter, IActivityProvider activityProvider)
        {   
            _bluetoothAdapter = bluetoothAdapter;
            _activityProvider = activityProvider;
        }

        public string Name
        {
            get { return _bluetoothAdapter.Name; }
        }

        public string Address
        {
            get { return _bluetoothAdapter.Address; }
        }

        public bool IsEnabled
        {
            get { return _bluetoothAdapter.IsEnabled; }
        }

        public bool HasAdapter
        {
            get { return _bluetoothAdapter != null; }
        }
        
        public BluetoothVisibilityState VisibilityState
        {
            get
            {
                // Only the two connectable scan modes are distinguished. Any other mode, for
                // example one where the device is neither connectable nor discoverable, maps to
                // Unknown.
                switch (_bluetoothAdapter.ScanMode)
                {
                    case ScanMode.Connectable:
                        return BluetoothVisibilityState.Connectable;
                    case ScanMode.ConnectableDiscoverable:
                        return BluetoothVisibilityState.ConnectableDiscoverable;
                    default:
                        return BluetoothVisibilityState.Unknown;
                }
            }
        }

        public bool IsDiscovering { get { return _bluetoothAdapter.IsDiscovering; } }

        public void EnableBluetooth()
        {
            _bluetoothAdapter.Enable();
        }

        public void DisableBluetooth()
        {
            _bluetoothAdapter.Disable();
        }

        /// <summary>
        /// Asks the system to make the device discoverable for visibilityTimeout seconds. If no
        /// activity is current, the request is dropped without an error.
        /// </summary>
        public void EnableVisibility(int visibilityTimeout)
        {
            var discoverableIntent = new Intent(BluetoothAdapter.ActionRequestDiscoverable);
            discoverableIntent.PutExtra(BluetoothAdapter.ExtraDiscoverableDuration, visibilityTimeout);
            var activity = _activityProvider.CurrentActivity;
            activity?.StartActivity(discoverableIntent);
        }

        public void StartDiscovery()
        {
            _bluetoothAdapter.StartDiscovery();
        }

        public void CancelDiscovery()
        {
            _bluetoothAdapter.CancelDiscovery();
        }

        public IBluetoothServerSocket ListenUsingRfcommWithServiceRecord(string name, string uuid)
        {
            // The uuid must be in the standard hyphenated text form; Java's UUID.FromString throws
            // on anything else.
            var u = Java.Util.UUID.FromString(uuid);
            var serverSocket = _bluetoothAdapter.ListenUsingRfcommWithServiceRecord(name, u);
            return new BluetoothServerSocketWrapper(serverSocket);
        }
    }
}
