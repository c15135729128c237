/*
 * Android broadcast receiver that raises StatusChangedEvent when the Bluetooth adapter finishes
 * switching on or off. It registers itself on the application context, guarded by a flag so that
 * repeated register or unregister calls do nothing. Subscribers get no state in the event and must
 * query the adapter themselves.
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
    public class BluetoothStatusChangedBroadcastReceiver : BroadcastReceiver, IStatusChangedBroadcastReceiver, IBroadcastReceiver
    {
        public event EventHandler StatusChangedEvent;

        public void RegisterBroadcastReceiver()
        {
            if (_isRegistered)
            {
                return;
            }
            var intentFilter = new IntentFilter(BluetoothAdapter.ActionStateChanged);
            Application.Context.RegisterReceiver(this, intentFilter);
            BroadcastReceiverHandler.Add(this);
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
            if (intent.Action == BluetoothAdapter.ActionStateChanged)
            {
                // int.MinValue is the fallback when the intent lacks the state extra; it matches
                // no case, so such intents are ignored.
                var state = intent.GetIntExtra(BluetoothAdapter.ExtraState, int.MinValue);
                // Only settled states fire the event. Transitional states and any unknown value
                // fall through with no effect, so listeners see one event per completed switch.
                switch (state)
                {
                    case (int)State.On:
                        {
                            FireStatusChangedEvent();
                            break;
                        }
                    case (int)State.TurningOn:
                    case (int)State.TurningOff:
                        {
                            // Intentionally left blank
                            break;
                        }
                    case (int)State.Off:
                        {
                            FireStatusChangedEvent();
                            break;
                        }
                }
            }
        }

        private void FireStatusChangedEvent()
        {
            if (StatusChangedEvent != null)
            {
                StatusChangedEvent(this, EventArgs.Empty);
            }
        }

        private bool _isRegistered = false;
    }
}
