/*
 * First handshake state on the agent, which accepts only a ConnectionRequest from the client. It
 * parses the client's version, checks it with the version validator, asks the permission manager
 * whether the agent holds all its permissions, and records a metric of the outcome. A compatible
 * client with all permissions gets the agent's own connection request in reply; its protocol and
 * SDK versions are stored in the settings, and the state moves on to waiting for the client's
 * answer. In every other case a ConnectionRejected is sent and an exception is thrown.
 */
using System;
using Beam.Agent.Core.Services;
using Beam.Common.Core.Commands.Handshake;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Core.Connection.Handshake
{
    public class AgentNoneState : ProtocolStateBase
    {
        private readonly IBluetoothConnection _connection;
        private readonly IVersionValidator _validator;
        private readonly IAgentApplicationSettings _settings;
        private readonly IMetrics _metrics;

        private readonly IPermissionManager _permissionManager;
        
        public AgentNoneState(
            ProtocolStateFactoryBase factory,
            ILogger logger,
            IBluetoothConnection connection,
            IVersionValidator validator,
            IAgentApplicationSettings settings,
            IMetrics metrics,
            IPermissionManager permissionManager)
            : base(factory, logger)
        {
            _connection = connection;
            _validator = validator;
            _settings = settings;
            _metrics = metrics;
            _permissionManager = permissionManager;
        }

        public override HandshakeState State { get { return HandshakeState.None; } }
        
        public override ProtocolStateBase GetNextState(HandshakeCommand command)
        {
            if (command.IsConnectionRequest)
            {
                Logger.Info("AgentNoneState -> Incoming connection request from: '" + command.AppName + "'");
                
                var validationResult = IsValidClientVersion(command);
                // Permissions are checked even for an incompatible client, so both the rejection
                // and the metric carry the real flag.
                bool hasAllPermissions = _permissionManager.HasAllPermissions();
                
                if (validationResult.IsValid)
                {
                    Logger.Info("AgentNoneState -> Client version is OK!");
                    // These are stored only for a compatible client; a rejected client leaves the
                    // earlier values in place.
                    _settings.ClientProtocolVersion = command.ProtocolVersion;
                    _settings.ClientSdkVersion = command.CurrentVersion;

                    if (hasAllPermissions)
                    {
                        TrackConnectionRequest(command, support: true, version: _validator.MinimumSupported, allPermissions: true);
                        SendConnectionRequest();
                        return StateFactory.GetConnectionRequestState();
                    }
                    else
                    {
                        Logger.Info("AgentNoneState -> Client version is OK but Agent does not have enough permissions! Reject connection.");
                        TrackConnectionRequest(command, support: false, version: _validator.MinimumSupported, allPermissions: false);
                        // The rejection is written before the exception is thrown, and in this
                        // branch it always reports missing permissions.
                        SendConnectionRejected(false);
                        throw new LackPermissionsException();
                    }
                }

                Logger.Warning("AgentNoneState -> Client version is incompatible with this version of Agent! ");
                Logger.Warning(string.Format(
                    "AgentNoneState -> Client version is '{0}' required version '{1}'. Disconnecting...",
                    command.CurrentVersion, _validator.MinimumSupported));
                TrackConnectionRequest(command, support: false, version: _validator.MinimumSupported, allPermissions: hasAllPermissions);
                
                SendConnectionRejected(hasAllPermissions);
                // AgentConnectionManager.OpenBluetoothChannel catches this exception type
                // separately to report the incompatible device.
                throw new IncompatibleVersionException(validationResult);
            }

            throw new ProtocolException("Wrong command order! When in 'None' state expect only 'ConnectionRequest' command.");
        }

        /// <summary>
        /// The Version constructor throws when CurrentVersion is null or is not a dotted version
        /// such as '2.1.0'. The method is virtual, so a subclass can replace the check.
        /// </summary>
        protected virtual VersionValidationResult IsValidClientVersion(HandshakeCommand command)
        {
            var version = new Version(command.CurrentVersion);
            return _validator.ValidateApplicationVersion(version);
        }

        private void SendConnectionRejected(bool hasAllPermissions)
        {
             _connection.WriteAsync(HandshakeCommand.ConnectionRejected(_validator.Current, _validator.MinimumSupported, hasAllPermissions))
                        .AwaitWithUnwrapError();
        }

        /// <summary>
        /// Replies with the validator's current and minimum supported versions and a 'Beam Agent
        /// v{Current}' label.
        /// </summary>
        private void SendConnectionRequest()
        {
            _connection.WriteAsync(HandshakeCommand.ConnectionRequest(
                _validator.Current,
                _validator.MinimumSupported,
                string.Empty,
                string.Format("Beam Agent v{0}", _validator.Current),
                0))
                .AwaitWithUnwrapError();
        }

        /// <summary>
        /// The booleans are lower-cased, so their values read 'true' or 'false'. Every caller
        /// passes the validator's minimum supported version as the version.
        /// </summary>
        private void TrackConnectionRequest(HandshakeCommand command, bool support, Version version, bool allPermissions)
        {
            _metrics.Track("receive.connection.request", new System.Collections.Generic.Dictionary<string, string>()
            {
                { "request.from.app.name", command.AppName },
                { "request.from.app.version", command.CurrentVersion },
                { "request.from.app.protocol", command.ProtocolVersion.ToString() },
                { "client.required.version", version.ToString() },
                { "support.client", support.ToString().ToLower() },
                { "agent.has.all.permissions", allPermissions.ToString().ToLower() }
            });
        }
    }
}
