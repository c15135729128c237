/*
 * Android broadcast receiver that listens for Bluetooth scan-mode changes and raises a plain
 * StatusChangedEvent for each one. Registration goes through the application context, and a flag
 * keeps register and unregister calls idempotent. The event carries no scan-mode details, so
 * handlers must read the adapter's state themselves.
 */
using System;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Utilities;

namespace Beam.Common.Droid.Connection.Bluetooth
{
    public class BluetoothScanModeChangedBroadcastReceiver : BroadcastReceiver, IStatusChangedBroadcastReceiver, IBroadcastReceiver
    {
        public event EventHandler StatusChangedEvent;

        public override void OnReceive(Context context, Intent intent)
        {
            // The filter already limits delivery to this action, but the check also guards against
            // direct calls with other intents.
            if (intent.Action == BluetoothAdapter.ActionScanModeChanged)
            {
                InvokeOnReceiveEvent();
            }
        }

        public void RegisterBroadcastReceiver()
        {
            // Registering twice with Android would deliver each broadcast twice, so repeat calls
            // do nothing.
            if (_isRegistered)
            {
                return;
            }

            var intentFilter = new IntentFilter(BluetoothAdapter.ActionScanModeChanged);
            Application.Context.RegisterReceiver(this, intentFilter);
            BroadcastReceiverHandler.Add(this);
            _isRegistered = true;
        }

        public void UnRegisterBroadcastReceiver()
        {
            if (!_isRegistered)
            {
                return;
            }

            // Only the Android registration is undone here; clearing the flag lets a later
            // RegisterBroadcastReceiver register again.
            Application.Context.UnregisterReceiver(this);
            _isRegistered = false;
        }

        private void InvokeOnReceiveEvent()
        {
            StatusChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        private bool _isRegistered = false;
    }
}
