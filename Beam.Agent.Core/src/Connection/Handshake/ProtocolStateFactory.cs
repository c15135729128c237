/*
 * Builds the agent's handshake states, each call returning a new instance wired with this factory
 * and the logger, connection, validator, settings, metrics and permission manager it was given.
 * The states call back into the factory to move on, so the chain runs from None to connection
 * request to connection granted. The disconnect-request state is also created here.
 */
using Beam.Agent.Core.Services;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Core.Connection.Handshake
{
    public class ProtocolStateFactory : ProtocolStateFactoryBase
    {
        private readonly ILogger _logger;
        private readonly IBluetoothConnection _connection;
        private readonly IVersionValidator _versionValidator;
        private readonly IAgentApplicationSettings _settings;
        private readonly IMetrics _metrics;

        private readonly IPermissionManager _permissionManager;

        public ProtocolStateFactory(
            ILogger logger,
            IBluetoothConnection connection,
            IVersionValidator versionValidator,
            IAgentApplicationSettings settings,
            IMetrics metrics,
            IPermissionManager permissionManager)
        {
            _logger = logger;
            _connection = connection;
            _versionValidator = versionValidator;
            _settings = settings;
            _metrics = metrics;
            _permissionManager = permissionManager;
        }

        /// <summary>
        /// Each state receives the factory itself, so its GetNextState can ask for the next state.
        /// </summary>
        public override ProtocolStateBase GetNoneState()
        {
            return new AgentNoneState(this, _logger, _connection, _versionValidator, _settings, _metrics, _permissionManager);
        }

        public override ProtocolStateBase GetConnectionRequestState()
        {
            // The current version is read at the moment the state is created and kept by that
            // state.
            return new AgentConnectionRequestState(this, _logger, _versionValidator.Current, _settings);
        }

        public override ProtocolStateBase GetConnectionGrantedState()
        {
            return new AgentConnectionGrantedState(this, _logger, _connection);
        }

        public override ProtocolStateBase GetDisconnectRequestState()
        {
            return new AgentDisconnectRequestState(this, _logger);
        }
    }
}
