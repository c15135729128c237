/*
 * Turns agent connection changes into user feedback: a message and a lasting notification when a
 * device connects, a message when the connection ends, and an update notification on a version
 * mismatch. It keeps the last seen state and the last connected device name. Each transition is
 * judged against that stored state, not against the event's old state. Initialize must be called
 * before any events arrive. UnInitialize unsubscribes, removes the connection notification and, if
 * the manager is still Connected, shows the disconnected message.
 */
using System;
using Beam.Agent.Core;
using Beam.Agent.Core.Connection.Bluetooth;
using Beam.Common.Core;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Logs;
using Beam.Common.Droid.Connection.Bluetooth;
using Cirrious.CrossCore.Core;
using Xamarin.Essentials;

namespace Beam.Agent.Droid.ConnectionService
{
    public class ConnectionChangedNotifier : IConnectionChangedNotifier
    {
        private readonly IAgentConnectionManager _agentConnectionManager;
        private readonly IMessageBox _messageBox;
        private readonly INotificationManager _notificationManager;
        private readonly IStringResourceProvider _stringResourceProvider;

        /// <summary>
        /// Seeded from the manager in the constructor, so the first event is compared with the
        /// state at construction time; overwritten after every event.
        /// </summary>
        private DeviceConnectionState _previousConnectionState;
        /// <summary>
        /// Set on each connect and kept after a disconnect, so the disconnected message can still
        /// name the device; stays null until the first connect.
        /// </summary>
        private string _previousConnectedDeviceName;

        public ConnectionChangedNotifier(IAgentConnectionManager agentConnectionManager, IMessageBox messageBox, IStringResourceProvider stringResourceProvider, INotificationManager notificationManager)
        {
            _agentConnectionManager = agentConnectionManager;
            _messageBox = messageBox;
            _stringResourceProvider = stringResourceProvider;
            _notificationManager = notificationManager;

            _previousConnectionState = _agentConnectionManager.ConnectionState;
        }

        public void Initialize()
        {
            _agentConnectionManager.ConnectionStateChanged += OnClientConnectionStateChanged;
            _agentConnectionManager.IncompatibleDeviceVersion += OnIncompatibleDeviceVersion;
        }

        public void UnInitialize()
        {
            _agentConnectionManager.ConnectionStateChanged -= OnClientConnectionStateChanged;
            _agentConnectionManager.IncompatibleDeviceVersion -= OnIncompatibleDeviceVersion;
            ClearConnectedNotification();
            if (_agentConnectionManager.ConnectionState == DeviceConnectionState.Connected)
            {
                ShowDisconnectedFromMessage();
            }
        }

        public void ClearConnectedNotification()
        {
            _notificationManager.ClearNotification(NotificationType.ConnectionChanged);
        }
        
        public void ClearNoPermissionsNotification()
        {
            _notificationManager.ClearNotification(NotificationType.NoPermissions);
        }

        /// <summary>
        /// Example: stored Connecting, new Connected takes the connected branch; stored Connected,
        /// new Connected takes neither branch, so repeated Connected events show nothing twice.
        /// </summary>
        private void OnClientConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            // Any move away from Connected counts, e.g. Connected to Connecting or to Disconnected.
            if (BecomesDisconnected(e.NewConnectionState))
            {
                ClearConnectedNotification();
                ShowDisconnectedFromMessage();
            }
            else if (BecomesConneted(e.NewConnectionState))
            {
                // Stored before ShowConnectedNotification, because that method formats both texts
                // from this field rather than from the event.
                _previousConnectedDeviceName = e.DeviceName;
                ClearNoPermissionsNotification();
                ShowConnectedNotification();
            }

            // Updated on every event, including ones that match neither branch, so the next
            // comparison uses the latest state.
            _previousConnectionState = e.NewConnectionState;
        }

        private void ShowConnectedNotification()
        {
            _messageBox.ShowMessage(string.Format(_stringResourceProvider.GetStringResource(Resource.String.connection_connected_message), _previousConnectedDeviceName));

            var content = string.Format(_stringResourceProvider.GetStringResource(Resource.String.connection_hold_down_connection_message), _previousConnectedDeviceName);
            // Posted with an empty title under ConnectionChanged, the type that
            // ClearConnectedNotification removes.
            _notificationManager.Notify(string.Empty, content, NotificationType.ConnectionChanged);
        }

        private void ShowDisconnectedFromMessage()
        {
            // When no device has connected yet, the name is empty and no message is shown.
            if (!string.IsNullOrWhiteSpace(_previousConnectedDeviceName))
            {
                _messageBox.ShowMessage(string.Format(_stringResourceProvider.GetStringResource(Resource.String.connection_disconnected_message), _previousConnectedDeviceName));
            }
        }

        private bool BecomesDisconnected(DeviceConnectionState newState)
        {
            return _previousConnectionState == DeviceConnectionState.Connected && !(newState == DeviceConnectionState.Connected);
        }

        private bool BecomesConneted(DeviceConnectionState newState)
        {
            return _previousConnectionState != DeviceConnectionState.Connected && newState == DeviceConnectionState.Connected;
        }

        /// <summary>
        /// Only an invalid result that does not flag a remote update produces a notification; every
        /// other result is ignored here.
        /// </summary>
        private void OnIncompatibleDeviceVersion(object sender, VersionValidationResult versionValidationResult)
        {
            if (!versionValidationResult.IsValid && !versionValidationResult.RemoteUpdateNeeded)
            {
                var title = _stringResourceProvider.GetStringResource(Resource.String.notification_client_update_needed_title);
                var message = _stringResourceProvider.GetStringResource(Resource.String.notification_client_update_needed);
                _notificationManager.Notify(title, message, NotificationType.UpdateRequired);
            }
        }
    }
}
