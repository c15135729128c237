/*
 * Reports Bluetooth adapter state (presence, on/off, device name, visibility) through the adapter
 * wrapper and switches the radio or visibility through it. Initialize registers two broadcast
 * receivers and subscribes to their StatusChangedEvent, so adapter status changes come out as
 * BluetoothStatusChangedEvent and scan-mode changes as VisibilityStateChangedEvent. UnInitialize
 * undoes both registrations, and Initialize must run before either event can fire from the
 * receivers.
 */
using System;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Properties;

namespace Beam.Common.Core.Connection.Bluetooth
{
	/// <summary>
	/// Responsible for detection of changes in bluetooth status
	/// as well as turning on/off bluetooth on a device
	/// </summary>
	public class BluetoothStatusManager : IBluetoothStatusManager
	{
		public event EventHandler BluetoothStatusChangedEvent;
		public event EventHandler VisibilityStateChangedEvent;

		private readonly IBluetoothAdapterWrapper _bluetoothAdapterWrapper;
		private readonly IStatusChangedBroadcastReceiver _bluetoothStatusChangedBroadcastReceiver;
		private readonly IStatusChangedBroadcastReceiver _scanModeStatusChangedBroadcastReceiver;
		private readonly ILogger _logger;
		/// <summary>
		/// Set only after both receivers are registered and cleared by UnInitialize, so a second
		/// Initialize does not register the receivers twice.
		/// </summary>
		private bool _isInitialized;
		private readonly object _initializeLocker = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="BluetoothStatusManager"/> class.
		/// </summary>
		public BluetoothStatusManager(
            IBluetoothAdapterWrapper bluetoothAdapterWrapper, 
            IStatusChangedBroadcastReceiver bluetoothStatusChangedBroadcastReceiver,
            IStatusChangedBroadcastReceiver scanModeStatusChangedBroadcastReceiver, 
            ILogger logger)
		{
			_bluetoothAdapterWrapper = bluetoothAdapterWrapper;
			_bluetoothStatusChangedBroadcastReceiver = bluetoothStatusChangedBroadcastReceiver;
			_scanModeStatusChangedBroadcastReceiver = scanModeStatusChangedBroadcastReceiver;
			_logger = logger;
			_isInitialized = false;
		}

		/// <summary>
		/// Gets a value indicating whether Bluetooth is turned on
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				// A device without an adapter reports false without the wrapper's IsEnabled being
				// read.
				if (!HasAdapter)
				{
					return false;
				}
				return _bluetoothAdapterWrapper.IsEnabled;
			}
		}

		/// <summary>
		/// Gets a value indicating whether Bluetooth adapter is present on a device
		/// </summary>
		public bool HasAdapter
		{
			get
			{
				return _bluetoothAdapterWrapper.HasAdapter;
			}
		}

		/// <summary>
		/// Gets a value indicating current Bluetooth device name
		/// </summary>
		public string BluetoothDeviceName
		{
			get
			{
				// The fallback order is Name, then Address, then the resource default, and
				// whitespace-only counts as missing: a Name of "  " with a non-blank Address
				// returns the Address.
				if (!String.IsNullOrWhiteSpace(_bluetoothAdapterWrapper.Name))
				{
					return _bluetoothAdapterWrapper.Name;
				}
				if (!String.IsNullOrWhiteSpace(_bluetoothAdapterWrapper.Address))
				{
					return _bluetoothAdapterWrapper.Address;
				}
				return Resources.DefaultNotNamedDeviceName;	
			}
		}

		/// <summary>
		/// Gets current Bluetooth visibility state: Disabled/Enabled/Enabled(unlimited)
		/// </summary>
		public BluetoothVisibilityState VisibilityState
		{
			get
			{
				return _bluetoothAdapterWrapper.VisibilityState;
			}
		}

		/// <summary>
		/// Enable Bluetooth visibility
		/// </summary>
		public void EnableVisibility(int visibilityTimeout)
		{
			// Without an adapter the request is silently dropped; the timeout goes to the wrapper
			// unchanged.
			if (HasAdapter)
			{
				_bluetoothAdapterWrapper.EnableVisibility(visibilityTimeout);
			}
		}

		/// <summary>
		/// Toggles bluetooth on/off
		/// </summary>
		public void ToggleBluetooth()
		{
			// The current state picks the direction: enabled leads to DisableBluetooth, while
			// disabled or no adapter leads to EnableBluetooth, which does nothing without an
			// adapter.
			if (IsEnabled)
			{
				DisableBluetooth();
				return;
			}
			EnableBluetooth();
		}

		/// <summary>
		///  Prepare broadcast receiver, get adapter
		/// </summary>
		public void Initialize()
		{
			_logger.Debug("BluetoothStatusManager -> Before initializing BluetoothBrodcastReceiver");
			// The lock makes concurrent Initialize calls register the receivers at most once.
			lock (_initializeLocker)
			{
				if (_isInitialized)
				{
					_logger.Debug("BluetoothStatusManager -> Already initialized. Exit from initializing");
					return;
				}

				if (CanInitialize())
				{
					_bluetoothStatusChangedBroadcastReceiver.RegisterBroadcastReceiver();
					_bluetoothStatusChangedBroadcastReceiver.StatusChangedEvent += OnBluetoothStatusChangedChanged;
					_logger.Debug("BluetoothStatusManager -> Done registering BluetoothStatusBrodcastReceiver");

					_scanModeStatusChangedBroadcastReceiver.RegisterBroadcastReceiver();
					_scanModeStatusChangedBroadcastReceiver.StatusChangedEvent += OnScanModeStatusChangedChanged;
					_logger.Debug("BluetoothStatusManager -> Done registering ScanModeBroadcastReceiver");

					// Reached only on the success path, so a call made while no adapter was
					// present leaves the flag false and a later call can still register.
					_isInitialized = true;
				}
				else
				{
					_logger.Debug("BluetoothStatusManager -> Not able to initializing BluetoothBrodcastReceiver");
				}
			}
			// Raised outside the lock and also when no adapter was found, so listeners get the
			// current status at once; the already-initialized early return skips it.
			FireBluetoothStatusChangedEvent();
		}

		/// <summary>
		///  Un registers the BluetoothBrodcastReceiver
		/// </summary>
		public void UnInitialize()
		{
			_logger.Debug("BluetoothStatusManager -> Before UnInitialize");
			if (_isInitialized)
			{
				// The handlers are detached before each receiver is unregistered, the reverse of
				// the order in Initialize.
				_bluetoothStatusChangedBroadcastReceiver.StatusChangedEvent -= OnBluetoothStatusChangedChanged;
				_bluetoothStatusChangedBroadcastReceiver.UnRegisterBroadcastReceiver();

				_scanModeStatusChangedBroadcastReceiver.StatusChangedEvent -= OnScanModeStatusChangedChanged;
				_scanModeStatusChangedBroadcastReceiver.UnRegisterBroadcastReceiver();

				_isInitialized = false;
				_logger.Debug("BluetoothStatusManager -> Done UnInitializing");
			}
			else
			{
				_logger.Debug("BluetoothStatusManager -> Not able to do UnInitializing, current state is not Initialized");
			}
		}

		private bool CanInitialize()
		{
			// For now we need only one condition: presence of bluetooth adapter
			return _bluetoothAdapterWrapper.HasAdapter && !_isInitialized;
		}

		private void EnableBluetooth()
		{
			// Both checks mean a call on an already-enabled adapter does not reach the wrapper or
			// the log.
			if (HasAdapter && !IsEnabled)
			{
				_logger.Info("BluetoothStatusManager -> Enable Bluetooth");
				_bluetoothAdapterWrapper.EnableBluetooth();
			}
		}

		private void DisableBluetooth()
		{
			if (HasAdapter && IsEnabled)
			{
				_logger.Info("BluetoothStatusManager -> Disable Bluetooth");
				_bluetoothAdapterWrapper.DisableBluetooth();
			}
		}

		private void OnBluetoothStatusChangedChanged(object sender, EventArgs eventArgs)
		{
			// IsEnabled is read again here, so the log shows the wrapper's state at the time the
			// handler runs.
			_logger.Info(String.Format("BluetoothStatusManager -> Bluetooth Status Changed. IsEnabled = '{0}'", IsEnabled));
			FireBluetoothStatusChangedEvent();
		}

		private void OnScanModeStatusChangedChanged(object sender, EventArgs eventArgs)
		{
			FireVisibilityStateChangedEvent();
		}

		private void FireBluetoothStatusChangedEvent()
		{
			// The event is raised only when at least one handler is attached.
			if (BluetoothStatusChangedEvent != null)
			{
				BluetoothStatusChangedEvent(this, EventArgs.Empty);
			}
		}

		private void FireVisibilityStateChangedEvent()
		{
			if (VisibilityStateChangedEvent != null)
			{
				VisibilityStateChangedEvent(this, EventArgs.Empty);
			}
		}
	}
}
