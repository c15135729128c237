/*
 * Starts the agent's services in two groups, each at most once until Destroy. The untrusted group
 * registers the SMS-sent receiver and the SMS notifier. It starts on the main thread when the
 * connection manager moves into Connected from another state. The trusted group initializes
 * Bluetooth status and starts the connection listener. Destroy tears both groups down and resets
 * their flags; Clear only clears the listener's notification and stops it.
 */
using Beam.Agent.Core.Connection.Bluetooth;
using Beam.Agent.Core.Services;
using Beam.Agent.Core.SmsHandler;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Logs;
using Beam.Agent.Droid.SmsHandler;
using Cirrious.CrossCore.Core;

namespace Beam.Agent.Droid.Services
{
    public class ServiceInitializer : IServiceInitializer
    {
        /// <summary>
        /// One lock serves both groups, so their setup never runs concurrently.
        /// </summary>
        private readonly object _initializationObj = new object();
        private readonly ISmsNotifier _notifier;
        private readonly IBluetoothStatusManager _bluetoothStatusManager;
        private readonly IConnectionListener _connectionListener;
        private readonly IMvxMainThreadDispatcher _dispatcher;
        private readonly ILogger _logger;
        private readonly SmsSentReceiver _smsStatusChangedReceiver;

        private bool _initialized;
        private bool _initializedBluetooth;

        public ServiceInitializer(
            ISmsNotifier notifier,
            IBluetoothStatusManager bluetoothStatusManager,
            IConnectionListener connectionListener,
            ISendingSmsStatusQueue sendSmsQueue,
            IConnectionManager connectionManager,
            IMvxMainThreadDispatcher dispatcher,
            ILogger logger)
        {
            _notifier = notifier;
            _bluetoothStatusManager = bluetoothStatusManager;
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            _logger = logger;
            _smsStatusChangedReceiver = new SmsSentReceiver();

            connectionManager.ConnectionStateChanged += OnConnectionChanged;
            // The receiver gets the logger and the send queue here, but it only starts receiving
            // once InitializeUntrustedServices registers it.
            _smsStatusChangedReceiver.Init(_logger, sendSmsQueue);
        }

        public void InitializeUntrustedServices()
        {
            // This check skips the lock on the common already-done path. The flag is checked again
            // under the lock, so two racing callers run setup only once.
            if (_initialized)
            {
                return;
            }

            lock (_initializationObj)
            {
                if (_initialized)
                {
                    return;
                }

                _initialized = true;

                _smsStatusChangedReceiver.RegisterBroadcastReceiver();
                _notifier.TryRegister();

                _logger.Info("ServiceInitializer -> Done initialization of the untrusted services");
            }
        }

        public void InitializeTrustedServices()
        {
            if (_initializedBluetooth)
            {
                return;
            }

            lock (_initializationObj)
            {
                if (_initializedBluetooth)
                {
                    return;
                }

                _initializedBluetooth = true;

                _bluetoothStatusManager.Initialize();
                _connectionListener.Initialize();
                // OnStartCommand does not wait for the first listen attempt, so the lock is
                // released before listening has actually started.
                _connectionListener.OnStartCommand();

                _logger.Info("ServiceInitializer -> Done initialization of trusted services");
            }
        }

        public void Destroy()
        {
            // Teardown takes no lock and runs even if a group was never initialized.
            _connectionListener?.OnDestroy();
            _notifier.UnRegister();
            _smsStatusChangedReceiver.UnRegisterBroadcastReceiver();
            _bluetoothStatusManager.UnInitialize();

            // Both flags are reset, so a later start or connection sets the services up again.
            _initialized = false;
            _initializedBluetooth = false;
        }

        public void Clear()
        {
            // Both flags stay set, so later Initialize calls return early until Destroy resets
            // them.
            _connectionListener?.ClearNotification();
            _connectionListener?.OnDestroy();
        }

        private void OnConnectionChanged(object sender, Common.Core.Connection.ConnectionStateEventArgs e)
        {
            // Example: Connecting to Connected triggers setup; Connected to Connected does not.
            // The work is posted to the main thread and not run inline.
            if (e.OldConnectionState != Common.Core.Connection.DeviceConnectionState.Connected &&
                e.NewConnectionState == Common.Core.Connection.DeviceConnectionState.Connected)
            {
                _dispatcher.RequestMainThreadAction(() =>
                {
                    InitializeUntrustedServices();
                });
            }
        }
    }
}
