/*
 * Keeps the agent listening for incoming Bluetooth connections. Initialize subscribes to Bluetooth
 * status and connection state events, and OnStartCommand makes one immediate listen attempt. Each
 * Bluetooth status change, and each state change to something other than Connecting or Connected,
 * queues a delayed attempt. Attempts are chained so they run one after another: each waits the
 * timeout, then listens only if the state and adapter allow it. OnDestroy cancels the shared
 * token, which stops queued and waiting attempts, and then tears down subscriptions and the
 * manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Agent.Core.Connection.Bluetooth;
using Beam.Agent.Core.Services;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Utilities;

namespace Beam.Agent.Droid.ConnectionService
{
    public class ConnectionListener : IConnectionListener
    {
        /// <summary>
        /// Guards _lastOperation so handlers raised on different threads append to one chain
        /// without dropping a link.
        /// </summary>
        private readonly object _lockOperation = new object();
        /// <summary>
        /// Default wait in milliseconds before each chained attempt: 3000 ms, or 3 seconds.
        /// </summary>
        private const int StartListeningTimeout = 3000;

        private readonly IAgentConnectionManager _agentConnectionManager;
        private readonly IBluetoothStatusManager _bluetoothStatusManager;
        private readonly IConnectionChangedNotifier _connectionChangedNotifier;
        private readonly ILogger _logger;

        /// <summary>
        /// Created once per instance and never replaced. After OnDestroy cancels it, any later
        /// chained attempt on this instance is cancelled at once.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Starts as a completed task, so the first chained operation runs as soon as it is
        /// appended.
        /// </summary>
        private Task _lastOperation = Task.FromResult(true);
        /// <summary>
        /// Wait before each chained attempt; the second constructor lets callers choose it.
        /// </summary>
        private int _listeningTimeout;

        public ConnectionListener(IAgentConnectionManager agentConnectionManager, IBluetoothStatusManager bluetoothStatusManager, IConnectionChangedNotifier connectionChangedNotifier, ILogger logger)
            : this(agentConnectionManager, bluetoothStatusManager, connectionChangedNotifier, logger, StartListeningTimeout) { }

        public ConnectionListener(IAgentConnectionManager agentConnectionManager, IBluetoothStatusManager bluetoothStatusManager, IConnectionChangedNotifier connectionChangedNotifier, ILogger logger, int startListeningTimeout)
        {
            _agentConnectionManager = agentConnectionManager;
            _bluetoothStatusManager = bluetoothStatusManager;
            _connectionChangedNotifier = connectionChangedNotifier;
            _logger = logger;
            _listeningTimeout = startListeningTimeout;
        }

        public void Initialize()
        {
            _logger.Info("ConnectionListener -> Initialize called");
            RegisterEventListeners();
            _connectionChangedNotifier.Initialize();
            _bluetoothStatusManager.Initialize();
        }

        /// <summary>
        /// This call does not wait: the attempt runs at once, and any failure is logged instead of
        /// being thrown to the caller.
        /// </summary>
        public async void OnStartCommand()
        {
            _logger.Info("ConnectionListener -> OnStartCommand called");

            try
            {
                await StartListeningForInCommingConnections();
            }
            catch (Exception e)
            {
                _logger.Error(e, "ConnectionListener -> Failed to start listening for incoming connection on Start");
            }
        }

        public void OnDestroy()
        {
            _logger.Info("ConnectionListener -> OnDestroy called");

            // Cancels chained restarts, including one still waiting in its delay.
            _cancellationTokenSource?.Cancel();
            UnRegisterEventListeners();
            _connectionChangedNotifier.UnInitialize();
            BroadcastReceiverHandler.ClearResources();

            // A pending listen is cancelled only while in Connecting (listening); other states are
            // left to Clear.
            if (_agentConnectionManager.ConnectionState == DeviceConnectionState.Connecting)
            {
                _agentConnectionManager.CancelListenForIncomingConnections();
            }

            _agentConnectionManager?.Clear();
        }

        public void ClearNotification()
        {
            _connectionChangedNotifier.ClearConnectedNotification();
        }
        
        /// <summary>
        /// ContinueWith passes the previous task to the operation, and Unwrap returns a task that
        /// finishes when the operation's inner task does. The default continuation runs whether the
        /// previous link succeeded, failed or was cancelled, so one bad link does not stall the
        /// chain. Example: two status changes in quick succession mean the second 3 s wait starts
        /// only after the first attempt ends.
        /// </summary>
        protected virtual Task ChainAsyncOperation(Func<Task, Task> operation, CancellationToken token)
        {
            lock (_lockOperation)
            {
                _lastOperation = _lastOperation.ContinueWith(operation, token).Unwrap();
                return _lastOperation;
            }
        }

        private bool CanStartListeningForIncommingConnections()
        {
            // Skips listening when already Connecting (listening) or Connected, or when Bluetooth is
            // off or absent.
            return IsInConnectableState() && _bluetoothStatusManager.IsEnabled && _bluetoothStatusManager.HasAdapter;
        }

        private bool IsInConnectableState()
        {
            return _agentConnectionManager.ConnectionState != DeviceConnectionState.Connecting &&
                   _agentConnectionManager.ConnectionState != DeviceConnectionState.Connected;
        }

        private void RegisterEventListeners()
        {
            _logger.Debug("ConnectionListener -> RegisterEventListeners");
            _bluetoothStatusManager.BluetoothStatusChangedEvent += OnBluetoothStatusChanged;
            _agentConnectionManager.ConnectionStateChanged += OnAgentConnectionStateChanged;
        }

        private void UnRegisterEventListeners()
        {
            _logger.Debug("ConnectionListener -> UnRegisterEventListeners");
            _bluetoothStatusManager.BluetoothStatusChangedEvent -= OnBluetoothStatusChanged;
            _agentConnectionManager.ConnectionStateChanged -= OnAgentConnectionStateChanged;
        }

        private async void OnBluetoothStatusChanged(object sender, EventArgs e)
        {
            _logger.Debug("ConnectionListener -> Bluetooth Status Changed");
            try
            {
                // Only cancellation is caught here. Listen failures are already logged inside
                // StartListeningForInCommingConnections.
                await ChainAsyncOperation(t => StartListeningWithDelay(), _cancellationTokenSource.Token);
            }
            catch (TaskCanceledException)
            {
                _logger.Info("ConnectionListener -> Could not open RFCOM socket. Operation was cancelled");
            }
        }

        private async void OnAgentConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            _logger.Debug("ConnectionListener -> Detected connection state changed");

            // These two states mean a listen is pending or a device is connected. Any other new
            // state, such as Disconnected, queues a restart.
            if (e.NewConnectionState == DeviceConnectionState.Connecting || e.NewConnectionState == DeviceConnectionState.Connected)
            {
                _logger.Debug($"ConnectionListener -> Ignore Connection changed since new state is '{e.NewConnectionState}'");
                return;
            }

            try
            {
                await ChainAsyncOperation(t => StartListeningWithDelay(), _cancellationTokenSource.Token);
            }
            catch (TaskCanceledException)
            {
                _logger.Info("ConnectionListener -> Could not open RFCOM socket. Operation was cancelled");
            }
        }

        /// <summary>
        /// Listen errors are logged and not rethrown, so the chained task completes normally and
        /// the next link still runs.
        /// </summary>
        private async Task StartListeningForInCommingConnections()
        {
            if (CanStartListeningForIncommingConnections())
            {
                try
                {
                    _logger.Info("ConnectionListener -> Start Listening for Incoming Connections");
                    await _agentConnectionManager.ListenForIncomingConnections();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "ConnectionListener -> Failed to start listening for Incoming Connections");
                }
            }
        }

        private async Task StartListeningWithDelay()
        {
            // The wait observes the token, so OnDestroy during the delay ends the attempt with
            // cancellation before any listen call.
            await Task.Delay(_listeningTimeout, _cancellationTokenSource.Token);
            await StartListeningForInCommingConnections();
        }
    }
}
