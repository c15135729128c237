/*
 * Implements the Bluetooth status manager over a fake adapter. State reads go straight to the
 * adapter wrapper, and toggling and visibility calls are forwarded to it. The fake adapter's
 * change callbacks are raised again as this manager's own events, with EventArgs.Empty. The
 * constructor subscribes at once, so Initialize and UnInitialize have nothing to do and the
 * subscriptions last as long as the adapter.
 */
using System;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Properties;

namespace Beam.Common.Core.Connection.Bluetooth.Fake
{
    public class FakeBluetoothStatusManager : IBluetoothStatusManager
    {
        private readonly IBluetoothAdapterWrapper _bluetoothAdapterWrapper;

        public FakeBluetoothStatusManager(IBluetoothAdapterWrapper bluetoothAdapterWrapper, ILogger logger)
        {
            // The cast throws InvalidCastException for any wrapper that does not also implement
            // IFakeBluetoothAdapter.
            var fakeBluetoothAdapter = (IFakeBluetoothAdapter)bluetoothAdapterWrapper;

            this._bluetoothAdapterWrapper = bluetoothAdapterWrapper;
            fakeBluetoothAdapter.VisibilityChanged += FakeAdapter_VisibilityChanged;
            fakeBluetoothAdapter.BluetoothStatusChanged += FakeAdapter_BluetoothStatusChanged;
        }

        public event EventHandler BluetoothStatusChangedEvent;

        public event EventHandler VisibilityStateChangedEvent;

        public bool IsEnabled => this._bluetoothAdapterWrapper.IsEnabled;

        /// <summary>
        /// Reports an adapter whatever the wrapper holds.
        /// </summary>
        public bool HasAdapter => true;

        /// <summary>
        /// Tries a non-blank name, then a non-blank address, then the resource default. A
        /// whitespace-only name with a set address returns the address.
        /// </summary>
        public string BluetoothDeviceName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this._bluetoothAdapterWrapper.Name))
                {
                    return this._bluetoothAdapterWrapper.Name;
                }

                if (!string.IsNullOrWhiteSpace(this._bluetoothAdapterWrapper.Address))
                {
                    return this._bluetoothAdapterWrapper.Address;
                }

                return Resources.DefaultNotNamedDeviceName;
            }
        }

        public BluetoothVisibilityState VisibilityState => this._bluetoothAdapterWrapper.VisibilityState;

        /// <summary>
        /// The direction is chosen from IsEnabled as read at call time.
        /// </summary>
        public void ToggleBluetooth()
        {
            if (this.IsEnabled)
            {
                this.DisableBluetooth();
            }
            else
            {
                this.EnableBluetooth();
            }
        }

        public void EnableVisibility(int visibilityTimeout)
        {
            this._bluetoothAdapterWrapper.EnableVisibility(visibilityTimeout);
        }

        public void Initialize()
        {
        }

        public void UnInitialize()
        {
        }

        protected virtual void OnBluetoothStatusChangedEvent(EventArgs e)
        {
            // Nothing is raised when no handler is subscribed.
            var handler = this.BluetoothStatusChangedEvent;
            handler?.Invoke(this, e);
        }

        protected virtual void OnVisibilityStateChangedEvent(EventArgs e)
        {
            var handler = this.VisibilityStateChangedEvent;
            handler?.Invoke(this, e);
        }

        private void EnableBluetooth()
        {
            this._bluetoothAdapterWrapper.EnableBluetooth();
        }

        private void DisableBluetooth()
        {
            this._bluetoothAdapterWrapper.DisableBluetooth();
        }

        private void FakeAdapter_VisibilityChanged()
        {
            this.OnVisibilityStateChangedEvent(EventArgs.Empty);
        }

        private void FakeAdapter_BluetoothStatusChanged()
        {
            this.OnBluetoothStatusChangedEvent(EventArgs.Empty);
        }
    }
}
