using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipelines;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Beam.Agent.Core;
using Beam.Agent.Core.Commands.Handlers;
using Beam.Agent.Core.Connection.Bluetooth;
using Beam.Agent.Core.Connection.Handshake;
using Beam.Agent.Core.Properties;
using Beam.Agent.Core.SelfTest;
using Beam.Agent.Core.Services;
using Beam.Agent.Core.SmsHandler;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Commands.Connection;
using Beam.Common.Core.Commands.Handshake;
using Beam.Common.Core.Commands.Mms;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Logs;
using Xunit;

namespace Beam.Tests
{
    /// <summary>
    /// Rules the protocol jobs rest on: packet serialization, socket framing, failed replies,
    /// listening, the agent handshake, and the self-test SMS text.
    /// </summary>
    public class CoreRuleTests
    {
        private static readonly ILogger Logger = Fake<ILogger>.Create();

        public static IEnumerable<object[]> PacketTypes =>
            typeof(Packet).Assembly.GetTypes()
                .Where(t => typeof(Packet).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => new object[] { t });

        [ModuleInitializer]
        internal static void InitializeSerializer()
        {
            SerializeManager.Initialize();
        }

        [Theory]
        [MemberData(nameof(PacketTypes))]
        public void EveryPacketTypeRoundTripsThroughSerializeManager(Type type)
        {
            var packet = (Packet)Activator.CreateInstance(type);
            packet.RequestId = "request-1";

            var bytes = SerializeManager.Serialize(packet);

            Assert.True(SerializeManager.TryDeserialize(bytes, out var copy));
            Assert.IsType(type, copy);
            Assert.Equal("request-1", copy.RequestId);
            Assert.Equal(bytes, SerializeManager.Serialize(copy));
        }

        [Fact]
        public async Task PingOverFramedSocketsIsAnsweredWithTheRequestsCommandId()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using var clientTcp = new TcpClient();
            var connecting = clientTcp.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            using var agentTcp = await listener.AcceptTcpClientAsync();
            await connecting;
            listener.Stop();

            var factory = Fake<IBluetoothChannelFactory>.Create((name, args) => new BluetoothChannel(Logger, null));
            var agent = new BluetoothConnection(Logger, factory);
            var manager = new AgentConnectionManager(agent, null, null, Logger);
            var pingHandler = new PingRequestHandler(manager, Logger, null);
            agent.OnReceivePacket += (sender, e) => pingHandler.Execute(e.Packet);
            agent.OpenChannel(Socket(agentTcp), CancellationToken.None);

            var client = new BluetoothConnection(Logger, factory);
            var reply = new TaskCompletionSource<Packet>();
            client.OnReceivePacket += (sender, e) => reply.TrySetResult(e.Packet);
            client.OpenChannel(Socket(clientTcp), CancellationToken.None);

            var ping = new PingRequest();
            await client.WriteAsync(ping);

            var response = Assert.IsType<PingResponse>(await reply.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(ping.CommandId, response.RequestId);
        }

        [Fact]
        public async Task AChannelReportsALostConnectionOnceAndAgainAfterItIsReopenedButNotAfterDispose()
        {
            Action behaviorLost = null;
            var behavior = Fake<IConnectionStateBehavior>.Create((name, args) =>
                name == "add_OnConnectionLost" ? behaviorLost = (Action)args[0] : null);
            var channel = new BluetoothChannel(Logger, behavior);
            var reports = 0;
            channel.OnLostConnection += (sender, e) => reports++;

            var run = channel.Open(Socket(new Pipe().Reader.AsStream()), CancellationToken.None);
            behaviorLost();
            await run.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(1, reports);

            run = channel.Open(Socket(new Pipe().Reader.AsStream()), CancellationToken.None);
            Assert.False(run.IsCompleted);
            behaviorLost();
            await run.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(2, reports);

            run = channel.Open(Socket(new Pipe().Reader.AsStream()), CancellationToken.None);
            channel.Dispose();
            await run.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(2, reports);
        }

        [Fact]
        public void OpeningWithoutASocketOrWithACancelledTokenLeavesNoChannelOpen()
        {
            var factory = Fake<IBluetoothChannelFactory>.Create((name, args) => new BluetoothChannel(Logger, null));
            var connection = new BluetoothConnection(Logger, factory);

            Assert.True(connection.OpenChannel(Socket(new Pipe().Reader.AsStream()), CancellationToken.None));
            Assert.False(connection.OpenChannel(null, CancellationToken.None));
            Assert.False(connection.IsChannelOpen);

            Assert.True(connection.OpenChannel(Socket(new Pipe().Reader.AsStream()), CancellationToken.None));
            Assert.False(connection.OpenChannel(Socket(new Pipe().Reader.AsStream()), new CancellationToken(true)));
            Assert.False(connection.IsChannelOpen);
        }

        [Fact]
        public async Task AHandlerFailureIsAnsweredWithAFailedReplyToTheRequest()
        {
            var written = new List<Packet>();
            var manager = Fake<IAgentConnectionManager>.Create((name, args) =>
            {
                if (name == nameof(IAgentConnectionManager.WriteCommand))
                {
                    written.Add((Packet)args[0]);
                    return Task.FromResult(true);
                }

                return null;
            });
            var reader = Fake<IMmsReader>.Create((name, args) => throw new InvalidOperationException("The cursor is closed."));
            var request = new MmsContentDescriptionRequest(5);

            await new MmsContentDescriptionRequestHandler(reader, manager, Logger, null).Execute(request);

            var reply = Assert.IsType<MmsContentDescriptionResponse>(Assert.Single(written));
            Assert.Equal(request.CommandId, reply.RequestId);
            Assert.True(reply.OperationFailed);
            Assert.False(reply.NoPermissions);
        }

        [Fact]
        public async Task CancellingAPendingListenEndsItSoListeningCanStartAgain()
        {
            var listens = 0;
            var accept = new TaskCompletionSource<IBluetoothSocket>();
            var serverSocket = Fake<IBluetoothServerSocket>.Create((name, args) =>
            {
                if (name == nameof(IBluetoothServerSocket.Close))
                {
                    // As on Android, closing the server socket ends a blocked accept with an error.
                    accept.TrySetException(new IOException("bt socket closed"));
                }

                return name == nameof(IBluetoothServerSocket.AcceptAsync) ? accept.Task : null;
            });
            var adapter = Fake<IBluetoothAdapterWrapper>.Create((name, args) =>
            {
                listens++;
                return serverSocket;
            });
            var manager = new AgentConnectionManager(Fake<IBluetoothConnection>.Create(),
                new IncommingConnectionSocketProvider(adapter, Logger), Fake<IHandshakeHandler>.Create(), Logger);

            var listening = manager.ListenForIncomingConnections();
            manager.CancelListenForIncomingConnections();

            await listening.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(DeviceConnectionState.Disconnected, manager.ConnectionState);
            await manager.ListenForIncomingConnections().WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(2, listens);
        }

        [Fact]
        public async Task SupportedClientIsAnsweredWithConnectionRequestAndGrantedAfterConnectionGranted()
        {
            var written = new List<HandshakeCommand>();
            var handler = CreateHandshakeHandler(written, hasPermissions: true);
            var handshake = handler.DoHandshake(null, CancellationToken.None);

            handler.PackageReceived(ClientRequest("0.0.52"));
            Assert.Equal(HandshakeState.ConnectionRequest, Assert.Single(written).State);
            Assert.NotEqual(HandshakeState.ConnectionGranted, handler.CurrentConnectionState);

            handler.PackageReceived(HandshakeCommand.ConnectionGranted(string.Empty, "TestClient"));
            Assert.Equal(HandshakeState.ConnectionGranted, await handshake.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.Equal(HandshakeState.ConnectionGranted, handler.CurrentConnectionState);
        }

        [Theory]
        [InlineData("0.0.51", true, typeof(IncompatibleVersionException))]
        [InlineData("0.0.52", false, typeof(LackPermissionsException))]
        public async Task OldClientOrPhoneLackingPermissionsIsRejected(string clientVersion, bool hasPermissions, Type failure)
        {
            var written = new List<HandshakeCommand>();
            var handler = CreateHandshakeHandler(written, hasPermissions);
            var handshake = handler.DoHandshake(null, CancellationToken.None);

            handler.PackageReceived(ClientRequest(clientVersion));

            var reply = Assert.Single(written);
            Assert.Equal(HandshakeState.ConnectionRejected, reply.State);
            Assert.Equal(hasPermissions, reply.PermissionsGranted);
            await Assert.ThrowsAsync(failure, () => handshake);
        }

        [Fact]
        public void SelfTestSmsBodyIsTheResourceTextWithAFourDigitCode()
        {
            var pattern = "^" + Regex.Escape(Resources.BeamVerificationSms).Replace(@"\{0}", "[1-9][0-9]{3}") + "$";

            Assert.Matches(pattern, RandomSmsGenerator.GetSmsBody());
        }

        /// <summary>A desktop client's ConnectionRequest at the given version.</summary>
        private static HandshakeCommand ClientRequest(string version)
        {
            return HandshakeCommand.ConnectionRequest(new Version(version), new Version(0, 0, 52), string.Empty, "TestClient", 1);
        }

        /// <summary>The agent's handshake handler as ProtocolStateFactory builds it, writing its replies into the list.</summary>
        private static AgentHandshakeHandler CreateHandshakeHandler(List<HandshakeCommand> written, bool hasPermissions)
        {
            var connection = Fake<IBluetoothConnection>.Create((name, args) =>
            {
                if (name == nameof(IBluetoothConnection.WriteAsync))
                {
                    written.Add((HandshakeCommand)args[0]);
                }

                return null;
            });
            var version = Fake<IApplicationVersion>.Create((name, args) =>
                name == "get_Current" ? new Version(0, 0, 60) : name == "get_MinimumSupported" ? new Version(0, 0, 52) : null);
            var permissions = Fake<IPermissionManager>.Create((name, args) =>
                name == nameof(IPermissionManager.HasAllPermissions) ? hasPermissions : null);
            var factory = new ProtocolStateFactory(Logger, connection, new VersionValidator(version),
                Fake<IAgentApplicationSettings>.Create(), Fake<IMetrics>.Create(), permissions);
            return new AgentHandshakeHandler(Logger, factory, 10000);
        }

        /// <summary>A Bluetooth socket whose streams are the TCP connection's stream.</summary>
        private static IBluetoothSocket Socket(TcpClient tcp)
        {
            return Socket(tcp.GetStream());
        }

        /// <summary>A Bluetooth socket whose input and output streams are the given stream.</summary>
        private static IBluetoothSocket Socket(Stream stream)
        {
            return Fake<IBluetoothSocket>.Create((name, args) => name.EndsWith("Stream") ? stream : null);
        }
    }
}
