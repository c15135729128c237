/*
 * Assembles the list of command handlers the agent keeps, giving each handler the subset of
 * injected services it needs. Every call to BuildPermanentExecutors creates fresh handler
 * instances in a fixed order: send SMS, sync, ping, MMS content description, MMS content part. The
 * returned list matches the executors parameter taken by AgentCommandHandlerService's constructor.
 */
using System.Collections.Generic;
using Beam.Agent.Core;
using Beam.Agent.Core.Commands.Handlers;
using Beam.Agent.Core.Connection.Bluetooth;
using Beam.Agent.Core.SmsHandler;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Core.Services
{
    public class AgentCommandExecutorBuilder
    {
        private readonly IAgentSmsSenderFactory _smsSenderFactory;
        private readonly IAgentConnectionManager _connectionManager;
        private readonly ISyncManager _syncManager;
        private readonly ILogger _logger;
        private readonly IMetrics _metrics;
        private readonly IMmsReader _mmsReader;
        private readonly IAgentApplicationSettings _settings;

        public AgentCommandExecutorBuilder(IAgentSmsSenderFactory smsSenderFactory, IAgentConnectionManager connectionManager, ISyncManager syncManager, ILogger logger, IMetrics metrics, IMmsReader mmsReader, IAgentApplicationSettings settings)
        {
            _smsSenderFactory = smsSenderFactory;
            _connectionManager = connectionManager;
            _syncManager = syncManager;
            _logger = logger;
            _metrics = metrics;
            _mmsReader = mmsReader;
            _settings = settings;
        }

        /// <summary>
        /// Two calls give two independent handler lists that share the same underlying services;
        /// only the send-SMS and MMS-content-part handlers receive the metrics service.
        /// </summary>
        public List<CommandHandlerBase> BuildPermanentExecutors()
        {
            var result = new List<CommandHandlerBase>();
            result.Add(new SendSmsRequestHandler(_smsSenderFactory, _connectionManager, _logger, _metrics, _settings));
            result.Add(new SyncRequestHandler(_syncManager, _connectionManager, _logger, _settings));
            result.Add(new PingRequestHandler(_connectionManager, _logger, _settings));
            result.Add(new MmsContentDescriptionRequestHandler(_mmsReader, _connectionManager, _logger, _settings));
            result.Add(new GetMmsContentPartRequestHandler(_mmsReader, _connectionManager, _logger, _metrics, _settings));

            return result;
        }
}
}
