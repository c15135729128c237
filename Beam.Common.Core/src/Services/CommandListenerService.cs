/*
 * Receives packets from the Bluetooth connection and routes each one either to the protocol
 * handler or to the command handler service, depending on the handshake state and the packet type.
 */
namespace Beam.Common.Core.Services
{
	using Beam.Common.Core.Connection;
	using Beam.Common.Core.Connection.Bluetooth;
	using Beam.Common.Core.Logs;

	public sealed class CommandListenerService : ICommandListenerService
	{
		private readonly IProtocolHandlerService _protocolHandler;
		private readonly ICommandHandlerService _commandHandlerService;
		private readonly ILogger _logger;

		public CommandListenerService(IBluetoothConnection connection,
			IProtocolHandlerService protocolHandler,
			ICommandHandlerService commandHandlerService,
			ILogger logger)
		{
			// Subscribing here starts routing as soon as the instance exists, and the connection's
			// event keeps a reference to this service.
			connection.OnReceivePacket += OnPacketRecived;
			_protocolHandler = protocolHandler;
			_commandHandlerService = commandHandlerService;
			_logger = logger;
		}

		private void OnPacketRecived(object sender, CommunicationPackageEventArgs e)
		{
			// Logs every packet before routing, including handshake traffic.
			_logger.Debug($"CommandListenerService -> Package Received, Command Id : {e.Packet.PacketType}");
			// Packets that arrive before ConnectionGranted, and handshake packets at any time (a
			// client's DisconnectRequest), go to the protocol handler, never to command handlers.
			if (_protocolHandler.CurrentConnectionState != Connection.Handshake.HandshakeState.ConnectionGranted
				|| e.Packet is Commands.Handshake.HandshakeCommand)
			{
				_protocolHandler.PackageReceived(e.Packet);
				return;
			}

			// Reached only once the connection is granted and the packet is not a handshake
			// command.
			_commandHandlerService.PackageReceived(e.Packet);
		}
	}
}
