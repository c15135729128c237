/*
 * A disposable raw-byte channel: Open takes an IBluetoothSocket, WriteAsync sends byte arrays,
 * OnPacketReceived delivers incoming bytes, and OnLostConnection reports a lost connection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Beam.Common.Core.Connection.Bluetooth
{
    public interface IBluetoothChannel : IDisposable
    {
        #region Connection

        event EventHandler<ChannelConnectionLostEventArgs> OnLostConnection;

        event Action<byte[]> OnPacketReceived;

        long LastReceivedPacketTicks { get; }

        Task Open(IBluetoothSocket socket, CancellationToken token);

        Task WriteAsync(byte[] packet, CancellationToken token);

        void ConnectionVerified(CancellationToken token);

        #endregion

    }
}
