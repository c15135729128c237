using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.IO;
using Beam.Common.Core.Logs;

namespace Beam.Common.Core.Connection.Bluetooth
{
    /// <summary>
    /// IChannel implementation that works
    /// over Bluetooth.
    /// </summary>
    /// <remarks>
    /// When a packet is received, the
    /// <see cref="OnPacketReceived"/> event
    /// is triggered.
    /// </remarks>
    public class BluetoothChannel: IBluetoothChannel
    {
        private const string Tag = nameof(BluetoothChannel);

        // Stream, Synchronization object lock and Cancellation fields
        private readonly object _lockWriteOperation = new object();
        /// <summary>
        /// Guards the disconnect flag so cancellation and the connection-lost notification happen
        /// at most once, whether the behavior, the receive loop or Dispose gets there first.
        /// </summary>
        private readonly object _lockDisconnectOperation = new object();
        private readonly ILogger _logger;
        private IBluetoothSocket _socket;
        private IConnectionStateBehavior _connectionStateBehavior;
        private bool _isDisconnected;
        private CancellationTokenSource _aggregatedCancellationTokenSource;

        /// <summary>
        /// Returns a Tasks that is completed when the last packet has been sent.
        /// </summary>
        private Task _lastWriteOperation = Task.FromResult(true);

        /// <summary>
        /// Cleared only by the connection-state behavior; once false, Run stops after the read in
        /// progress ends.
        /// </summary>
        private bool _waitForIncomingPacket = true;

        /// <summary>
        /// Written with Interlocked on every received chunk so other threads can read it without a
        /// lock; reset to zero each time a socket is opened.
        /// </summary>
        private long _lastReceivedPacketTicks;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="logger">The instance's ILogger</param>
        /// <param name="connectionStateBehavior">The instance Connection state behavior</param>
        public BluetoothChannel(ILogger logger, IConnectionStateBehavior connectionStateBehavior)
        {
            _logger = logger;
            _connectionStateBehavior = connectionStateBehavior;

            if (_connectionStateBehavior != null)
            {
                _connectionStateBehavior.OnConnectionLost += OnConnectionBehaviorTrigerConnectionLost;
            }
        }

        #region Channel Events

        public event EventHandler<ChannelConnectionLostEventArgs> OnLostConnection;

        /// <summary>
        /// Event that is fired when a packet is fully
        /// recibed (and assembled).
        /// </summary>
        public event Action<byte[]> OnPacketReceived;

        /// <summary>
        /// The ticks of the last packet received since the channel openned
        /// </summary>
        public long LastReceivedPacketTicks
        {
            get { return Interlocked.Read(ref _lastReceivedPacketTicks);}
        }

        #endregion

        protected Stream InStream { get; set; }
        protected Stream OutStream { get; set; }

        /// <summary>
        /// Initializes the Bluetooth Channel with
        /// the corresponding bluetooth socket.
        /// </summary>
        /// <param name="socket">The connection socket</param>
        /// <param name="token">Cancellation token source</param>
        /// <returns>An awaitable task for the operation</returns>
        public Task Open(IBluetoothSocket socket, CancellationToken token)
        {
            _socket = socket;
            Stream tmpIn;
            Stream tmpOut;
            try
            {
                tmpIn = socket.InputStream;
                tmpOut = socket.OutputStream;

                // Zero means nothing has been received on this socket yet.
                System.Threading.Interlocked.Exchange(ref _lastReceivedPacketTicks, 0);
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "BluetoothChannel -> temp sockets not created.");
                throw new CommunicationException("Exception when creating input/output streams", ex);
            }

            // The returned task is the receive loop itself, so it completes only when the
            // connection breaks or is lost.
            return Open(tmpIn, tmpOut, token);
        }

        /// <summary>
        /// Closes and disposes the channel
        /// from Bluetooth operations.
        /// </summary>
        public void Dispose()
        {
            // Cancel first so the receive loop stops before the socket beneath it is closed.
            CancelConnectionAndClearBehavior();
            CloseSocket();
        }

        public Task WriteAsync(byte[] packet, CancellationToken token)
        {
            // Writes are queued behind one another so the header and body of two packets never
            // interleave on the stream.
            return ChainAsyncOperation(t => DoWriteAsync(packet, t), token);
        }

        public void ConnectionVerified(CancellationToken token)
        {
            _connectionStateBehavior?.Start(token);
        }

        protected virtual void OnReceivePacket(byte[] packet)
        {
            var receivePacket = OnPacketReceived;
            if (receivePacket == null)
            {
                return;
            }

            receivePacket(packet);
        }

        protected virtual void OnConnectionLost(CancellationToken token)
        {
            var lostConnection = OnLostConnection;
            if (lostConnection == null)
            {
                return;
            }

            lostConnection(this, new ChannelConnectionLostEventArgs(token));
        }

        protected async Task<byte[]> ReadPacket(CancellationToken token)
        {
            // read the packet header (the packet length)
            var length = await ReadBytesAsync(InStream, 4, token).ConfigureAwait(false);
            // A zero length is a packet with no body; Run skips it without raising
            // OnPacketReceived.
            var packetLength = GetPacketLength(length);

            if (packetLength == 0)
            {
                return null;
            }

            // A negative length can only come from a corrupt header; throwing makes Run report the
            // connection as lost.
            if (packetLength < 0)
            {
                throw new IOException("Invalid packet length received.");
            }

            // Maximum size of bytes to read
            const int chunkSize = 1024;

            // buffer that grows as the packet data arrives
            using (var buffer = new MemoryStream(Math.Min(packetLength, chunkSize)))
            {
                // Current information read offset
                int offset = 0;

                // keep reading from the network while there
                // is more data to get
                while (offset < packetLength)
                {
                    // Last chunk size 
                    var lastChunkSize = (packetLength - offset) > chunkSize ? chunkSize : (packetLength - offset);
                    // The receive time is updated per chunk, so a large packet still counts as
                    // activity while it is arriving.
                    var received = await ReadBytesAsync(InStream, lastChunkSize, token).ConfigureAwait(false);

                    // Local time ticks; compare only with other DateTime.Now values.
                    Interlocked.Exchange(ref _lastReceivedPacketTicks, DateTime.Now.Ticks);
                    buffer.Write(received, 0, lastChunkSize);
                    offset += lastChunkSize;
                }

                return buffer.ToArray();
            }
        }

        protected async virtual Task Run(CancellationToken token)
        {
            while (_waitForIncomingPacket)
            {
                try
                {
                    // Any exception, including cancellation or end of stream, ends the loop; it
                    // raises OnLostConnection only if neither the behavior nor Dispose got there first.
                    var packet = await ReadPacket(token);

                    if (packet != null)
                    {
                        OnReceivePacket(packet);
                    }
                }
                catch (Exception)
                {
                    _logger.Info("BluetoothChannel -> Connection was broken. Socket was closed");
                    bool wasDisconnected;
                    lock (_lockDisconnectOperation)
                    {
                        wasDisconnected = _isDisconnected;
                        _isDisconnected = true;
                    }

                    if (!wasDisconnected)
                    {
                        OnConnectionLost(token);
                    }
                    break;
                }
            }
        }

        protected virtual Task ChainAsyncOperation(Func<CancellationToken, Task> operation, CancellationToken token)
        {
            lock (_lockWriteOperation)
            {
                // Continues whether or not the previous write faulted or was cancelled, so one
                // failed write does not block the ones after it. If the token is already
                // cancelled, the continuation never runs and this write and all later ones are
                // cancelled.
                _lastWriteOperation = _lastWriteOperation.ContinueWith(t => operation(token), token).Unwrap();
                return _lastWriteOperation;
            }
        }

        /// <summary>
        /// Internal method called to connect the
        /// communication to a specific bluetooth socket
        /// that has already been connected.
        /// </summary>
        /// <param name="inStream">The input stream of data</param>
        /// <param name="outStream">The output stream of data</param>
        /// <param name="token">Cancellation token source</param>
        /// <returns>An awaitable task for the operation</returns>
        private Task Open(Stream inStream, Stream outStream, CancellationToken token)
        {
            InStream = inStream;
            OutStream = outStream;

            lock (_lockDisconnectOperation)
            {
                // A new socket is a new connection: the stop and disconnect flags of the last one
                // are cleared, and its linked source is released.
                _waitForIncomingPacket = true;
                _isDisconnected = false;
                _aggregatedCancellationTokenSource?.Dispose();
                // A linked source lets Dispose or the behavior cancel reads without cancelling the
                // caller's token.
                _aggregatedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
                token = _aggregatedCancellationTokenSource.Token;
            }

            return Run(token);
        }

        private async Task<byte[]> ReadBytesAsync(Stream stream, int size, CancellationToken token)
        {
            int length;
            int totalBytesRead = 0;
            // Reads into a scratch array and copies it to the result at the running offset. Asking
            // for at most size - totalBytesRead bytes means the result can never overflow.
            var tmpData = new byte[size];
            var tmpBuffer = new byte[size];

            while (totalBytesRead < size && stream.CanRead &&
                   (length = await stream.ReadAsync(tmpData, 0, size - totalBytesRead, token).ConfigureAwait(false)) > 0)
            {
                Array.Copy(tmpData, 0, tmpBuffer, totalBytesRead, length);
                totalBytesRead += length;
            }

            // Fewer bytes than requested means the stream closed mid-packet; this is turned into
            // an IOException that Run treats as a lost connection.
            if (totalBytesRead < size)
            {
                throw new IOException("The stream ended before the expected data was read.");
            }

            return tmpBuffer;
        }

        private int GetPacketLength(byte[] packet)
        {
            // The header uses the platform's byte order, the same order GetPacketHeader writes, so
            // both ends must share it.
            return BitConverter.ToInt32(packet, 0);
        }

        private byte[] GetPacketWithHeader(byte[] buffer)
        {
            var header = GetPacketHeader(buffer);
            // Frame layout: a 4-byte length followed by the body. A 10-byte packet becomes 14
            // bytes with the header value 10.
            var newBuffer = new byte[buffer.Length + header.Length];

            Array.Copy(header, newBuffer, header.Length);
            Array.Copy(buffer, 0, newBuffer, header.Length, buffer.Length);

            return newBuffer;
        }

        private byte[] GetPacketHeader(byte[] packet)
        {
            return BitConverter.GetBytes(packet.Length);
        }

        private async Task DoWriteAsync(byte[] packet, CancellationToken token)
        {
            try
            {
                var data = GetPacketWithHeader(packet);

                await OutStream.WriteAsync(data, 0, data.Length, token).ConfigureAwait(false);
                await OutStream.FlushAsync(token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.Info("BluetoothChannel -> Exception during write operation");
                throw new CommunicationException("Exception while writing to the remote device.", ex);
            }
        }

        private void OnConnectionBehaviorTrigerConnectionLost()
        {
            // Set before the disconnect check so the loop stops even on a second call.
            _waitForIncomingPacket = false;
            // Checked once without the lock as a fast path, then again inside it, so only one
            // caller cancels and notifies.
            if (_isDisconnected)
            {
                return;
            }

            lock (_lockDisconnectOperation)
            {
                if (_isDisconnected)
                {
                    return;
                }

                _isDisconnected = true;

                if (_aggregatedCancellationTokenSource != null)
                {
                    _aggregatedCancellationTokenSource.Cancel();
                }
            }

            // Raised outside the lock so handlers can call Dispose, which takes the same lock,
            // without deadlocking.
            OnConnectionLost(CancellationToken.None);
        }

        private void CloseSocket()
        {
            try
            {
                if (_socket != null)
                {
                    _socket.Close();
                    _socket = null;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Also marks the channel disconnected, so a later connection-lost trigger from the
        /// behavior or the receive loop is ignored.
        /// </summary>
        private void CancelConnectionAndClearBehavior()
        {
            lock (_lockDisconnectOperation)
            {
                _isDisconnected = true;
                try
                {
                    if (_aggregatedCancellationTokenSource != null)
                    {
                        _aggregatedCancellationTokenSource.Cancel();
                        _aggregatedCancellationTokenSource.Dispose();
                        _aggregatedCancellationTokenSource = null;
                    }

                    if (_connectionStateBehavior != null)
                    {
                        _connectionStateBehavior.Stop();
                        _connectionStateBehavior = null;
                    }

                }
                catch (Exception)
                {

                }
            }
        }
    }
}
