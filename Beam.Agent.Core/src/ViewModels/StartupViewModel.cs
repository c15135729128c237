/*
 * Backs the agent's startup screen, showing whether Bluetooth is on, whether the phone is
 * discoverable and the client connection state. It lets the user toggle Bluetooth and make the
 * phone discoverable. Bluetooth status and visibility events are subscribed in the constructor and
 * dropped in OnDestroy. Connection-state events are subscribed only between OnResume and OnPause.
 * ConnectionState is computed on each read from Bluetooth enablement, the cached visibility and
 * the connection manager, so any change to those raises its notification again.
 */
using Beam.Common.Core.Commands.Sms;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;
using Beam.Agent.Core.Connection.Bluetooth;
using Beam.Agent.Core.Properties;
using Beam.Agent.Core.Services;
using Cirrious.MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using Beam.Common.Core;

namespace Beam.Agent.Core.ViewModels
{
    public class StartupViewModel : AgentBaseViewModel
    {
        /// <summary>
        /// Time (in seconds), that agent is going to be discoverable
        /// </summary>
        private const int DefaultVisibilityTimeout = 120;

        /// <summary>
        /// Both displayed device names are cut by TruncateWithDots to this length.
        /// </summary>
        private const int DeviceMaxLength = 50;
        private readonly IBluetoothStatusManager _bluetoothStatusManager;
        private readonly ILogger _logger;
        private readonly IMetrics _metrics;
        private readonly IMessageBox _messageBox;
        private readonly IAgentConnectionManager _agentConnectionManager;
        /// <summary>
        /// This flag is updated only from the status manager, never by the IsBluetoothEnabled
        /// setter.
        /// </summary>
        private bool _isBluetoothEnabled;
        
        private IMvxCommand _makeDiscoverable;
        private BluetoothVisibilityState _visibilityState;

        public StartupViewModel(IBluetoothStatusManager bluetoothStatusManager, IAgentConnectionManager agentConnectionManager, IMessageBox messageBox,
                                ILogger logger, IMetrics metrics, IPermissionManager permissionManager, IServiceInitializer serviceInitializer)
            : base(permissionManager, serviceInitializer)
        {
            _logger = logger;
            _metrics = metrics;
            _messageBox = messageBox;
            _agentConnectionManager = agentConnectionManager;
            _bluetoothStatusManager = bluetoothStatusManager;

            _logger.Debug("StartupViewModel -> StartupViewModel constructing");

            // The toggle stays locked until OnServiceInitialized or the next Bluetooth status
            // change enables it.
            CanChangeBluetoothState = false;

            if (!HasBluetoothAdapter)
            {
                // Without an adapter the screen closes after the dialog and returns before
                // subscribing, so no Bluetooth events reach this instance.
                _messageBox.ShowConfirmDialog(Resources.BeamCantStartTitle, Resources.BeamRequiresBluetoothText, Resources.OkButton, r => Close(this));
                return;
            }

            _bluetoothStatusManager.VisibilityStateChangedEvent += OnBluetoothVisibilityChanged;
            _bluetoothStatusManager.BluetoothStatusChangedEvent += OnBluetoothStatusChanged;

            _isBluetoothEnabled = _bluetoothStatusManager.IsEnabled;
            _visibilityState = _bluetoothStatusManager.VisibilityState;
        }

        public event EventHandler AnimationShown;

        public IMvxCommand MakeDiscoverableCommand
        {
            // The command is created lazily on first read, so _makeDiscoverable is null until
            // then; handlers that can run earlier use ?. on it.
            get { return _makeDiscoverable ?? (_makeDiscoverable = new MvxCommand(MakeDiscoverable, CanMakeDiscoverable)); }
        }

        public BluetoothVisibilityState VisibilityState
        {
            get { return _visibilityState; }
            private set
            {
                // The equality check suppresses notifications when CanMakeDiscoverable or the
                // visibility event writes back the same state.
                if (value == _visibilityState)
                {
                    return;
                }

                _visibilityState = value;
                RaisePropertyChanged(() => VisibilityState);
                // ConnectionState and ConnectedDeviceName are raised too, because
                // GetConnectionState reads VisibilityState.
                RaisePropertyChanged(() => ConnectionState);
                RaisePropertyChanged(() => ConnectedDeviceName);
            }
        }

        public DeviceConnectionState ConnectionState
        {
            get { return GetConnectionState(); }
        }

        public bool HasBluetoothAdapter
        {
            get { return _bluetoothStatusManager.HasAdapter; }
        }

        public bool CanChangeBluetoothState { get; set; }

        public bool IsBluetoothEnabled
        {
            get { return _isBluetoothEnabled; }

            set
            {
                if (value == _isBluetoothEnabled || !HasBluetoothAdapter)
                {
                    return;
                }

                // The setter never stores value. It disables the switch and toggles the radio, and
                // OnBluetoothStatusChanged later writes the real state and re-enables the switch.
                // Because it toggles rather than sets, it depends on value differing from the
                // cached state, which the check above guarantees.
                CanChangeBluetoothState = false;
                RaisePropertyChanged(() => CanChangeBluetoothState);

                _metrics.Track("change.bluetooth.state", new Dictionary<string, string> { { "new.value", value.ToString().ToLower() } });
                _bluetoothStatusManager.ToggleBluetooth();
            }
        }

        public string BluetoothDeviceName
        {
            get { return _bluetoothStatusManager.BluetoothDeviceName.TruncateWithDots(DeviceMaxLength); }
        }

        public string ConnectedDeviceName
        {
            get { return _agentConnectionManager.ConnectedDeviceName.TruncateWithDots(DeviceMaxLength); }
        }

        public override void OnResume()
        {
            // The handler is added on each resume and removed in OnPause, so connection changes
            // are ignored while paused. The two raises refresh anything that changed in the
            // meantime.
            _agentConnectionManager.ConnectionStateChanged += OnAgentConnectionStatusChanged;
            RaisePropertyChanged(() => ConnectionState);
            RaisePropertyChanged(() => ConnectedDeviceName);

            base.OnResume();
        }

        public override void OnPause()
        {
            _agentConnectionManager.ConnectionStateChanged -= OnAgentConnectionStatusChanged;
        }

        public override void OnStop()
        {
        }

        public override void OnDestroy()
        {
            // The constructor's subscriptions end with the view, as the manager outlives it.
            _bluetoothStatusManager.VisibilityStateChangedEvent -= OnBluetoothVisibilityChanged;
            _bluetoothStatusManager.BluetoothStatusChangedEvent -= OnBluetoothStatusChanged;
        }

        protected override void OnServiceInitialized()
        {
            // Unlocks the Bluetooth toggle once the base class reports its services are ready.
            CanChangeBluetoothState = true;
            RaisePropertyChanged(()=>CanChangeBluetoothState);
        }

        private void MakeDiscoverable()
        {
            _logger.Info("StartupViewModel -> Make phone discoverable");
            _metrics.Track("make.discoverable");

            try
            {
                // This re-evaluates CanMakeDiscoverable before visibility is requested, which also
                // refreshes VisibilityState from the manager.
                _makeDiscoverable.RaiseCanExecuteChanged();
                // Requests discoverability for DefaultVisibilityTimeout seconds; the visibility
                // event that follows updates the state and the command.
                _bluetoothStatusManager.EnableVisibility(DefaultVisibilityTimeout);
                AnimationShown?.Invoke(this, EventArgs.Empty);

            }
            catch (Exception e)
            {
                _logger.Error(e, "StartupViewModel -> Not able to make device visible");
				_messageBox.ShowMessage("Not able to make device visible");
				// The command is re-queried so the button reflects the state after the failed
				// request.
				_makeDiscoverable.RaiseCanExecuteChanged();
			}
        }

        private bool CanMakeDiscoverable()
        {
            // This is a side effect of the can-execute check: it syncs VisibilityState and raises
            // its notifications if the manager's state has moved.
            VisibilityState = _bluetoothStatusManager.VisibilityState;
            // Example: while the state is ConnectableDiscoverable the command is disabled; any
            // other state enables it.
            var canMakeDiscoverable = VisibilityState != BluetoothVisibilityState.ConnectableDiscoverable;
            _logger.Debug($"StartupViewModel -> Can make discoverable: '{canMakeDiscoverable}'");
            
            return canMakeDiscoverable;
        }

        private void OnBluetoothVisibilityChanged(object sender, EventArgs e)
        {
            VisibilityState = _bluetoothStatusManager.VisibilityState;

            _logger.Debug($"StartupViewModel -> Bluetooth visibility changed. New visibility state: '{VisibilityState}'");

            if (VisibilityState == BluetoothVisibilityState.ConnectableDiscoverable)
            {
                // This fires whenever the state becomes ConnectableDiscoverable, independently of
                // MakeDiscoverable's own raise.
                AnimationShown?.Invoke(this, EventArgs.Empty);
            }
            _makeDiscoverable?.RaiseCanExecuteChanged();
        }

        private void OnBluetoothStatusChanged(object sender, EventArgs e)
        {
            // Any status event ends the lock set by the IsBluetoothEnabled setter. The cached flag
            // is reread from the manager rather than assumed to have toggled.
            CanChangeBluetoothState = true;
            _isBluetoothEnabled = _bluetoothStatusManager.IsEnabled;
            RaisePropertyChanged(() => CanChangeBluetoothState);
            RaisePropertyChanged(() => IsBluetoothEnabled);
            _logger.Debug("StartupViewModel -> Is Bluetooth Enabled: " + _isBluetoothEnabled);
        }

        private void OnAgentConnectionStatusChanged(object sender, ConnectionStateEventArgs e)
        {
            // Property notifications are posted through InvokeOnMainThread; the log line below
            // runs on the calling thread.
            InvokeOnMainThread(() =>
            {
                RaisePropertyChanged(() => ConnectionState);
                RaisePropertyChanged(() => ConnectedDeviceName);   
            });
            
            _logger.Debug("StartupViewModel -> Connection Status changed: " + e.DeviceName);
        }

        /// <summary>
        /// A disabled adapter gives Off first. A Connecting state is reported by visibility
        /// instead: when enabled and Connecting with VisibilityState ConnectableDiscoverable, the
        /// result is ConnectableDiscoverable, and any other visibility gives
        /// ConnectableNotDiscoverable. Any non-Connecting state from the manager is passed through
        /// unchanged.
        /// </summary>
        private DeviceConnectionState GetConnectionState()
        {
            if (!_bluetoothStatusManager.IsEnabled)
            {
                return DeviceConnectionState.Off;
            }

            if (IsConnectingAndBluetoothVisibilityIsOn())
            {
                return DeviceConnectionState.ConnectableDiscoverable;
            }
            if (IsConnectingAndBluetoothVisibilityIsOff())
            {
                return DeviceConnectionState.ConnectableNotDiscoverable;
            }

            return _agentConnectionManager.ConnectionState;
        }

        private bool IsConnectingAndBluetoothVisibilityIsOn()
        {
            return _agentConnectionManager.ConnectionState == DeviceConnectionState.Connecting && VisibilityState == BluetoothVisibilityState.ConnectableDiscoverable;
        }

        private bool IsConnectingAndBluetoothVisibilityIsOff()
        {
            return _agentConnectionManager.ConnectionState == DeviceConnectionState.Connecting && VisibilityState != BluetoothVisibilityState.ConnectableDiscoverable;
        }
    }
}
