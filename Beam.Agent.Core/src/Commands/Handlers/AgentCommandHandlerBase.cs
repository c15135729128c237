/*
 * Runs a packet handler's work and turns its failures into replies. OnExecute does the work. A
 * LackPermissionsException sends a no-permissions reply, but only to clients above SDK version
 * 0.0.53, and then ends the connection. Any other exception is logged and answered with a default
 * reply of type T, which derived handlers may extend.
 */
using System;
using System.Threading.Tasks;
using Beam.Agent.Core.Connection.Bluetooth;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Core.Commands.Handlers
{
	public abstract class AgentCommandHandlerBase<T> : CommandHandlerBase where T : Packet, new()
	{
		private readonly ILogger _logger;
		private readonly IAgentConnectionManager _connectionManager;
		private readonly IAgentApplicationSettings _settings;

		protected abstract Task OnExecute(Packet packet);

		protected AgentCommandHandlerBase(ILogger logger, IAgentConnectionManager connectionManager, IAgentApplicationSettings settings)
		{
			_logger = logger;
			_connectionManager = connectionManager;
			_settings = settings;
		}

		/// <summary>
		/// Builds the error reply for the failed request by copying its CommandId into RequestId.
		/// noPermissions is true only on the permission-denied path.
		/// </summary>
		protected virtual T GetDefaultResponseOnError(Packet packet, bool noPermissions)
		{
			return new T
			{
				RequestId = packet.CommandId,
				NoPermissions = noPermissions
			};
		}

		protected override async Task ExecuteWithPermissionErrorHandling(Packet packet)
		{
			try
			{
				await OnExecute(packet);
			}
			catch (LackPermissionsException)
			{
				await OnPermissionDenied(packet);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, string.Format("AgentCommandHandlerBase<{0}>", typeof(T)));
				// The client still gets a reply to its request, so it does not wait for one in vain.
				await _connectionManager.WriteCommand(GetDefaultResponseOnError(packet, false)).ConfigureAwait(false);
			}
		}

		private async Task OnPermissionDenied(Packet packet)
		{
			_logger.Info("AgentSyncManager -> Unable to read data. Lack of permissions detected. Disconnecting...");
			// Example: client version 0.0.54 is greater than 0.0.53 and gets the reply; 0.0.53 or
			// lower is disconnected without one.
			if (new Version(_settings.ClientSdkVersion) > new Version(0,0,53))
			{
				await InformClientAboutPermissionRevoked(packet);
			}
			// The connection ends whether or not the client was told why.
			_connectionManager.TerminateConnection();
		}

		private async Task InformClientAboutPermissionRevoked(Packet packet)
		{
			await _connectionManager.WriteCommand(GetDefaultResponseOnError(packet, true)).ConfigureAwait(false);
		}
	}
}
