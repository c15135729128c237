using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Commands.Handshake;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Logs;

namespace Beam.Tests.Phone
{
    /// <summary>
    /// A desktop client: the project's own BluetoothConnection over a TCP connection to the phone's
    /// Bluetooth port, with the handshake done by hand (PROTOCOL.md §2.6).
    /// </summary>
    public sealed class DesktopClient : IDisposable
    {
        private static readonly ILogger Logger = Fake<ILogger>.Create();
        private readonly TcpClient _tcp;
        private readonly BluetoothConnection _connection;
        private readonly List<Packet> _received = new List<Packet>();

        private DesktopClient(TcpClient tcp)
        {
            _tcp = tcp;
            var factory = Fake<IBluetoothChannelFactory>.Create((name, args) => new BluetoothChannel(Logger, null));
            _connection = new BluetoothConnection(Logger, factory);
            _connection.OnReceivePacket += (sender, e) =>
            {
                lock (_received)
                {
                    _received.Add(e.Packet);
                    Monitor.PulseAll(_received);
                }
            };
            _connection.OnConnectionLost += (sender, e) => IsLost = true;
            var stream = tcp.GetStream();
            _connection.OpenChannel(Fake<IBluetoothSocket>.Create((name, args) => name.EndsWith("Stream") ? stream : null), CancellationToken.None);
        }

        /// <summary>True once the phone has closed the connection.</summary>
        public bool IsLost { get; private set; }

        /// <summary>Connects as soon as the phone listens (it re-listens a few seconds after a disconnect).</summary>
        public static DesktopClient Connect(int port, int seconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var tcp = new TcpClient();
                try
                {
                    tcp.Connect("127.0.0.1", port);
                    return new DesktopClient(tcp);
                }
                catch (SocketException) when (DateTime.UtcNow < deadline)
                {
                    tcp.Dispose();
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>Connects and completes the handshake as a current client.</summary>
        public static DesktopClient ConnectAndHandshake(int port)
        {
            var client = Connect(port);
            var answer = client.RequestConnection("0.0.60");
            if (answer.State != HandshakeState.ConnectionRequest)
            {
                throw new InvalidOperationException("The agent answered " + answer.State);
            }

            client.Send(HandshakeCommand.ConnectionGranted("", "TestClient"));
            return client;
        }

        /// <summary>Sends the client's ConnectionRequest and returns the agent's answer.</summary>
        public HandshakeCommand RequestConnection(string version)
        {
            Send(HandshakeCommand.ConnectionRequest(new Version(version), new Version(0, 0, 52), "", "TestClient"));
            return Receive<HandshakeCommand>();
        }

        /// <summary>Writes the packet to the phone, waiting up to 10 s.</summary>
        public void Send(Packet packet)
        {
            _connection.WriteAsync(packet).Wait(TimeSpan.FromSeconds(10));
        }

        /// <summary>Waits for a packet of the type that passes the check; packets seen are kept for later calls.</summary>
        public T Receive<T>(Func<T, bool> check = null, int seconds = 30) where T : Packet
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            lock (_received)
            {
                while (true)
                {
                    var index = _received.FindIndex(p => p is T typed && (check == null || check(typed)));
                    if (index >= 0)
                    {
                        var packet = (T)_received[index];
                        _received.RemoveAt(index);
                        return packet;
                    }

                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException("No " + typeof(T).Name + " came; received: " + string.Join(", ", _received.ConvertAll(p => p.GetType().Name)));
                    }

                    Monitor.Wait(_received, left);
                }
            }
        }

        /// <summary>Packets of the type received so far and not yet taken.</summary>
        public int Count<T>() where T : Packet
        {
            lock (_received)
            {
                return _received.FindAll(p => p is T).Count;
            }
        }

        public void Dispose()
        {
            _connection.Close();
            _tcp.Dispose();
        }
    }
}
