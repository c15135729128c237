/*
 * Runs the agent side of a Bluetooth link. ListenForIncomingConnections moves the state to
 * Connecting, waits for a socket from the incoming-connection provider, opens the channel on it
 * and runs the handshake, then settles the state as Connected or Disconnected. One
 * CancellationTokenSource, replaced on each listen, goes to the listener, the channel and the
 * handshake, so CancelListenForIncomingConnections stops whichever of those steps is running. Once
 * connected, WriteCommand sends packets, and TerminateConnection or Clear close the link. Changes
 * to Disconnected, LostConnection or ReconnectionFailed reset the handshake handler before the
 * base class handles them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Core.Connection.Bluetooth
{
    public class AgentConnectionManager : ConnectionManagerBase, IAgentConnectionManager
    {
        private readonly IIncommingConnectionSocketProvider _incommingConnectionSocketProvider;

        private readonly IHandshakeHandler _handshakeHandler;
        private readonly ILogger _logger;

        /// <summary>
        /// Takes the same dependencies in a different parameter order and forwards them to the main
        /// constructor.
        /// </summary>
        public AgentConnectionManager(
            IIncommingConnectionSocketProvider incommingConnectionSocketProvider,
            ILogger logger, 
            IHandshakeHandler handshakeHandler,
            IBluetoothConnection connection)
            : this(connection, incommingConnectionSocketProvider, handshakeHandler, logger)
        {
        }

        /// <summary>
        /// Guards only the state check and token setup in ListenForIncomingConnections; the awaits
        /// after it run outside the lock.
        /// </summary>
        private readonly object _lockListener = new object();

        public AgentConnectionManager(
            IBluetoothConnection bluetoothConnection,
            IIncommingConnectionSocketProvider incommingConnectionSocketProvider,
            IHandshakeHandler handshakeHandler,
            ILogger logger)
            : base(bluetoothConnection, logger)
        {
            _incommingConnectionSocketProvider = incommingConnectionSocketProvider;

            _handshakeHandler = handshakeHandler;
            _logger = logger;
        }

        /// <summary>
        /// Token source for the current listen and handshake. It is null until the first listen,
        /// and SetupCancellationToken cancels the old one before replacing it.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; set; }
        
        public async Task ListenForIncomingConnections()
        {
            // The check and the move to Connecting happen under one lock so two concurrent callers
            // cannot both start listening.
            lock (_lockListener)
            {
                // A second call while a listen or connection is active returns at once and leaves
                // the running one untouched; any other state starts a new listen.
                if (ConnectionState == DeviceConnectionState.Connecting || ConnectionState == DeviceConnectionState.Connected)
                {
                    return;
                }

                // The new token must exist before the await below reads
                // CancellationTokenSource.Token.
                SetupCancellationToken();
                SetConnectionState(DeviceConnectionState.Connecting, null);
            }

            var socket = await _incommingConnectionSocketProvider
                .ListenForIncommingConnections(CancellationTokenSource.Token)
                .ConfigureAwait(false);
            
            // A socket that arrives after cancellation is closed and the state goes back to
            // Disconnected.
            if (socket != null && !CancellationTokenSource.IsCancellationRequested)
            {
                _logger.Info("AgentConnectionManager -> Incoming connection detected.");
                // The handshake outcome inside OpenBluetoothChannel decides whether the state ends
                // as Connected or Disconnected.
                await OpenBluetoothChannel(socket);
            }
            else
            {
                socket?.Dispose();
                SetConnectionState(DeviceConnectionState.Disconnected, null);
            }
        }

        /// <summary>
        /// Cancelling the shared token also reaches OpenChannel and DoHandshake if a socket has
        /// already arrived, since they get the same token. Before any listen there is no token and
        /// nothing happens.
        /// </summary>
        public void CancelListenForIncomingConnections()
        {
            CancelOperation();
        }

        public void Clear()
        {
            // Each close sits in its own try, so an exception from the connection still lets the
            // provider close. Both exceptions are discarded, and the state is not changed here.
            try
            {
                BluetoothConnection?.Close();
            }
            catch { }

            try
            {
                _incommingConnectionSocketProvider?.Close();
            }
            catch { }
        }

        /// <summary>
        /// Returns true only when the write completed. Returns false when the channel is closed or
        /// the write throws CommunicationException; other exceptions reach the caller.
        /// </summary>
        public async Task<bool> WriteCommand(Packet packet)
        {
            if (BluetoothConnection.IsChannelOpen)
            {
                _logger.Debug("AgentConnectionManager -> Sending package '" + packet.PacketName + "' ");

                try
                {
                    await BluetoothConnection.WriteAsync(packet).ConfigureAwait(false);
                    return true;
                }
                catch (CommunicationException exception)
                {
                    _logger.Info("AgentConnectionManager -> Failed to send package, CommunicationException: " + exception.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// The finally moves the state to Disconnected even if Close throws, and that exception
        /// still propagates to the caller.
        /// </summary>
        public void TerminateConnection()
        {
            try
            {
                BluetoothConnection.Close();
            }
            finally
            {
                SetConnectionState(DeviceConnectionState.Disconnected, null);
            }
        }

        /// <summary>
        /// For Disconnected, LostConnection and ReconnectionFailed, the handshake handler is reset
        /// before the base class handles the change; Connecting and Connected leave it as is.
        /// </summary>
        protected override void OnConnectionStateChanged(
            DeviceConnectionState oldState, DeviceConnectionState newState, IDeviceDescription connectedDevice)
        {
            if (ShouldResetHandShakeHandler(newState))
            {
                _handshakeHandler.Reset();
            }

            base.OnConnectionStateChanged(oldState, newState, connectedDevice);
        }

        protected void SetupCancellationToken()
        {
            // Cancels any previous token first, so a listen or handshake still holding it stops
            // before the new one begins.
            CancelOperation();
            CancellationTokenSource = new CancellationTokenSource();
        }

        protected void CancelOperation()
        {
            if (CancellationTokenSource != null)
            {
                CancellationTokenSource.Cancel();
            }
        }

        private async Task OpenBluetoothChannel(IBluetoothSocket socket)
        {
            // If OpenChannel returns false, no handshake runs and the state goes straight back to
            // Disconnected.
            if (BluetoothConnection.OpenChannel(socket, CancellationTokenSource.Token))
            {
                try
                {
                    var state = await _handshakeHandler
                               .DoHandshake(BluetoothConnection, CancellationTokenSource.Token);

                    // ConnectionRejected or Terminate closes the channel. Any other result, for
                    // example ConnectionGranted, marks the link Connected with the socket's remote
                    // device.
                    if (state == HandshakeState.ConnectionRejected || state == HandshakeState.Terminate)
                    {
                        TerminateConnection();
                    }
                    else
                    {
                        SetConnectionState(DeviceConnectionState.Connected, new DeviceDescription(socket.RemoteDevice));
                    }
                }
                catch (IncompatibleVersionException exception)
                {
                    TerminateConnection();
                    OnIncompatibleDevice(exception.ValidationResult);
                }
                catch (Exception)
                {
                    TerminateConnection();
                }
            }
            else
            {
                SetConnectionState(DeviceConnectionState.Disconnected, null);
            }
        }

        private bool ShouldResetHandShakeHandler(DeviceConnectionState newState)
        {
            return newState == DeviceConnectionState.Disconnected
                   || newState == DeviceConnectionState.LostConnection
                   || newState == DeviceConnectionState.ReconnectionFailed;
        }
    }
}
