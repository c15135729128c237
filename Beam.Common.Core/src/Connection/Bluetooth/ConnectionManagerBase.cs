using System;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Logs;

namespace Beam.Common.Core.Connection.Bluetooth
{
	/// <summary>
	/// Stateful connection manager that serves as a central point for device connection
	/// Responsible for handling all communications from device and sending data to the remote device
	/// </summary>
    public abstract class ConnectionManagerBase : IConnectionManager
	{
		private readonly ILogger _logger;
		private readonly object _syncLocker = new object();

		/// <summary>
		/// The field is volatile so ConnectionState can be read without the lock; it is only
		/// written inside SetConnectionState.
		/// </summary>
		private volatile DeviceConnectionState _connectionState;
		private DeviceConnectionState _previousConnectionState;
		private bool _disposed;

		protected ConnectionManagerBase(IBluetoothConnection bluetoothConnection, ILogger logger)
		{
			BluetoothConnection = bluetoothConnection;
			_logger = logger;
			// Unsubscribed in Dispose; a subclass that replaces the connection must unsubscribe
			// itself.
			BluetoothConnection.OnConnectionLost += OnConnectionLost;
		}

		/// <summary>
		/// Fires when connection state has changed
		/// </summary>
		public event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged;

		/// <summary>
		/// Fires when received device that has unsupported version of our Application
		/// </summary>
		public event EventHandler<VersionValidationResult> IncompatibleDeviceVersion;

		/// <summary>
		/// States connected device
		/// </summary>
		public IDeviceDescription ConnectedDevice { get; set; }

		/// <summary>
		/// Gets name of connected device or String.Empty if device is not connected
		/// </summary>
		public string ConnectedDeviceName
		{
			get 
			{
				// Returns an empty name in any state except Connected, even if ConnectedDevice is
				// still set.
				if (ConnectionState != DeviceConnectionState.Connected)
				{
					return string.Empty;
				}

				return ConnectedDevice == null ? String.Empty : ConnectedDevice.Name;
			}
		}

		/// <summary>
		/// Gets the current connection state
		/// </summary>
		public DeviceConnectionState ConnectionState { get { return _connectionState; } }

		/// <summary>
		/// Gets reference to device's Bluetooth connection object
		/// </summary>
		public IBluetoothConnection BluetoothConnection { get; private set; }

		#region IDisposable implementation

		/// <summary>
		/// Disposes resources used by connection manager
		/// </summary>
		public void Dispose() 
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes resources used by connection manager
		/// </summary>
		/// <param name="disposing">Set to <c>true</c> to release managed resources</param>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			// Once disposed, BluetoothConnection is null, so later reads of that property return
			// null.
			if (disposing && BluetoothConnection != null)
			{
				BluetoothConnection.OnConnectionLost -= OnConnectionLost;
				BluetoothConnection.Dispose();
				BluetoothConnection = null;
			}

			_disposed = true;
		}

		#endregion

		#region Protected methods

		protected virtual void SetConnectionState(DeviceConnectionState newState, IDeviceDescription connectedDevice)
		{
			lock (_syncLocker) 
			{
				// When we fire several connection state at the same time - 
				// run this flow only once 
				if (_previousConnectionState != newState)
				{
					// We have to ignore lost connection event when we are already
					// disconnected OR we are trying to disconnect
					if (_connectionState == DeviceConnectionState.Disconnected ||
					    _connectionState == DeviceConnectionState.Disconnecting)
					{
						// LostConnection is ignored when the manager is already Disconnected or
						// Disconnecting, so a deliberate disconnect is not reported as a lost
						// connection.
						if (newState == DeviceConnectionState.LostConnection)
						{
						    _logger.Debug(
						        "ConnectionManagerBase -> Ignore firing LostConnection when we are in Disconnected state ");
                            return;
						}
					}

				    _logger.Debug(String.Format("ConnectionManagerBase -> New connection state '{0}'", newState));

					var oldState = _connectionState;
					_connectionState = newState;
					// This must run after _connectionState is updated, because it keeps the device
					// only when the new state is Connected.
					UpdateConnectedDevice(connectedDevice);

					_previousConnectionState = newState;
					// The event is raised while the lock is held, so a handler that waits on
					// another thread calling SetConnectionState would deadlock.
					OnConnectionStateChanged(oldState, newState, connectedDevice);
				}
			}
		}

		/// <summary>
		/// This function raise the connection state changed event
		/// </summary>
		/// <param name="oldState">The old connection state of the device</param>
		/// <param name="newState">The new connection state of the device</param>
		/// <param name="connectedDevice">The remote device that this event is fired for</param>
		protected virtual void OnConnectionStateChanged(DeviceConnectionState oldState, DeviceConnectionState newState, IDeviceDescription connectedDevice)
		{
			EventHandler<ConnectionStateEventArgs> handleConnectionStateChanged = ConnectionStateChanged;
			// Handler exceptions are logged and swallowed, so one failing subscriber cannot break
			// the state change.
			try 
			{
				if (handleConnectionStateChanged != null)
				{
					handleConnectionStateChanged(this, new ConnectionStateEventArgs(connectedDevice, oldState, newState));
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "ConnectionManagerBase -> OnConnectionStateChanged exception");
			}
		}

		/// <summary>
        /// Rise IncompatibleDeviceVersion event with validation result
        /// </summary>
		/// <param name="e">Validation result</param>
        protected virtual void OnIncompatibleDevice(VersionValidationResult e)
        {
            IncompatibleDeviceVersion?.Invoke(this, e);
        }

		#endregion

		#region Private methods

		private void OnConnectionLost(object sender, EventArgs eventArgs)
		{
			SetConnectionState(DeviceConnectionState.LostConnection, ConnectedDevice);
		}

		private void UpdateConnectedDevice(IDeviceDescription connectedDevice)
		{
			if (_connectionState == DeviceConnectionState.Connected)
			{
				ConnectedDevice = connectedDevice;
			}
			else
			{
				ConnectedDevice = null;
			}
		}

		#endregion
	}
}
