/*
 * Turns the three system Bluetooth discovery broadcasts (started, device found, finished) into
 * events, logging each step. A found device is reported only if it is not already bonded. Every
 * event starts with an empty delegate, so raising it needs no null check. Register and unregister
 * must be called in pairs around the discovery period.
 */
using System;
using Cirrious.CrossCore;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Bluetooth;

using Beam.Common.Core.Logs;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Connection;

namespace Beam.Common.Droid.Connection.Bluetooth
{
    public class DeviceDiscoveryBroadcastReceiver : BroadcastReceiver, IDeviceDiscoveryBroadcastReceiver
    {
        private readonly ILogger _logger;
        /// <summary>
        /// The empty delegate means an event is still safe to raise after every subscriber has
        /// detached.
        /// </summary>
        public event EventHandler DeviceDiscoveryStartedEvent = delegate { };
        public event EventHandler DeviceDiscoveryFinishedEvent = delegate { };
        public event EventHandler<DeviceFoundEventArgs> DeviceFoundEvent = delegate { };

        public DeviceDiscoveryBroadcastReceiver(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The same receiver is registered three times, once per action. A single
        /// UnregisterReceiver call then removes all three registrations.
        /// </summary>
        public void RegisterBroadcastReceiver()
        {
            _logger.Debug("DeviceDiscoveryBroadcastReceiver -> Register device discovery broadcast receiver");
            var filter = new IntentFilter(BluetoothAdapter.ActionDiscoveryStarted);
            Application.Context.RegisterReceiver(this, filter);
            filter = new IntentFilter(BluetoothDevice.ActionFound);
            Application.Context.RegisterReceiver(this, filter);
            filter = new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished);
            Application.Context.RegisterReceiver(this, filter);
        }

        public void UnRegisterBroadcastReceiver()
        {
            _logger.Debug("DeviceDiscoveryBroadcastReceiver -> UnRegister device discovery broadcast receiver");
            Application.Context.UnregisterReceiver(this);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // Any other action is ignored.
            switch (intent.Action)
            {
                case BluetoothAdapter.ActionDiscoveryStarted:
                    OnDeviceDiscoveryStarted();
                    break;
                case BluetoothDevice.ActionFound:
                    OnDeviceFound(intent);
                    break;
                case BluetoothAdapter.ActionDiscoveryFinished:
                    OnDeviceDiscoveryFinished();
                    break;
            }
        }

        private void OnDeviceDiscoveryStarted()
        {
            _logger.Debug("DeviceDiscoveryBroadcastReceiver -> Device discovery started");
            DeviceDiscoveryStartedEvent(this, EventArgs.Empty);
        }

        private void OnDeviceDiscoveryFinished()
        {
            _logger.Debug("DeviceDiscoveryBroadcastReceiver -> Done device discovery");
            DeviceDiscoveryFinishedEvent(this, EventArgs.Empty);
        }

        private void OnDeviceFound(Intent intent)
        {
            var bluetoothDevice = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
            IBluetoothDevice device = new BluetoothDeviceWrapper(bluetoothDevice);
            _logger.Debug($"DeviceDiscoveryBroadcastReceiver -> Found device '{device.Name}'");

            // Only devices whose bond state is None or Bonding raise DeviceFoundEvent. Bonded
            // devices are just logged.
            if (bluetoothDevice.BondState != Bond.Bonded)
            {
                var deviceInfo = new DeviceDescription(device);   
                _logger.Debug($"DeviceDiscoveryBroadcastReceiver -> Can bound to device '{device.Name}'");
                DeviceFoundEvent(this, new DeviceFoundEventArgs(deviceInfo));
            }
            else
                _logger.Debug($"DeviceDiscoveryBroadcastReceiver -> Device is already bounded '{device.Name}'");

        }
    }
}
