/*
 * Listens for the system's Bluetooth bond-state broadcasts and re-raises each one as
 * BondStateChangedEvent. The event carries a device description along with the new and previous
 * states mapped to the shared BondState. Registration is guarded by a flag, so repeated register
 * or unregister calls take effect only once. On registration the receiver is also handed to
 * BroadcastReceiverHandler.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Bluetooth;
using System;

namespace Beam.Common.Droid.Connection.Bluetooth
{
    public class BluetoothBondStateBroadcastReceiver :
        BroadcastReceiver,
        IBondStateChangedBroadcastReceiver,
        Core.Utilities.IBroadcastReceiver
    {
        /// <summary>
        /// Tracks whether the receiver is registered with the application context, which keeps
        /// register and unregister idempotent.
        /// </summary>
        private bool _isRegistered;
        public event EventHandler<BondStateChangedEventArgs> BondStateChangedEvent;

        public void RegisterBroadcastReceiver()
        {
            if (_isRegistered)
                return;

            var filter = new IntentFilter(BluetoothDevice.ActionBondStateChanged);
            Application.Context.RegisterReceiver(this, filter);
            Core.Utilities.BroadcastReceiverHandler.Add(this);
            _isRegistered = true;
        }

        public void UnRegisterBroadcastReceiver()
        {
            if (_isRegistered)
            {
                Application.Context.UnregisterReceiver(this);
                _isRegistered = false;
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != BluetoothDevice.ActionBondStateChanged)
                return;

            var device = intent.GetParcelableExtra(BluetoothDevice.ExtraDevice) as BluetoothDevice;
            // A missing state extra defaults to int.MinValue. That value matches neither Bonded
            // nor Bonding, so the converter reports it as None.
            var bondState = intent.GetIntExtra(BluetoothDevice.ExtraBondState, int.MinValue);
            var prebondState = intent.GetIntExtra(BluetoothDevice.ExtraPreviousBondState, int.MinValue);
            FireBondStateChangedEvent(device, (Bond)Enum.ToObject(typeof(Bond), bondState), (Bond)Enum.ToObject(typeof(Bond), prebondState));
        }

        private void FireBondStateChangedEvent(BluetoothDevice device, Bond state, Bond prevState)
        {
            // With no subscribers, the method returns before the device is wrapped.
            if (BondStateChangedEvent == null)
                return;

            var d = new DeviceDescription(new BluetoothDeviceWrapper(device));
            BondState s = BondStateConverter(state);
            BondState p = BondStateConverter(prevState);
            BondStateChangedEvent(this, new BondStateChangedEventArgs(d, s, p));
        }

        /// <summary>
        /// Any value other than Bonded or Bonding, including None and values outside the enum,
        /// becomes BondState.None.
        /// </summary>
        private BondState BondStateConverter(Bond state)
        {   
            switch (state)
            {
                case Bond.Bonded:
                    return BondState.Bonded;
                case Bond.Bonding:
                    return BondState.Bonding;
                default:
                    return BondState.None;
            }
        }
    }
}
