/*
 * A packet-level connection: OpenChannel takes a socket and reports success as a bool, WriteAsync
 * sends a Packet with or without a cancellation token, OnReceivePacket delivers incoming packets,
 * and OnConnectionLost signals a loss.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Commands;

namespace Beam.Common.Core.Connection.Bluetooth
{
    public interface IBluetoothConnection : IDisposable
    {
        #region Events

        event EventHandler OnConnectionLost;

        event EventHandler<CommunicationPackageEventArgs> OnReceivePacket;

        #endregion

        DateTime LastReceivedPacketTime { get; }

        bool IsChannelOpen { get; }

        bool OpenChannel(IBluetoothSocket socket, CancellationToken token);

        Task WriteAsync(Packet command);

        Task WriteAsync(Packet command, CancellationToken token);

        void ConnectionVerified(CancellationToken token);

        void Close();
    }
}
