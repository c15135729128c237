/*
 * Thin subclass that hands its handler list and logger to CommandHandlerServiceBase and sets Tag
 * to its own class name.
 */
using System.Collections.Generic;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Services;

namespace Beam.Agent.Core.Services
{
    public class AgentCommandHandlerService:CommandHandlerServiceBase
    {
        public AgentCommandHandlerService(List<CommandHandlerBase> executors, ILogger logger) : base(executors, logger)
        {
            Tag = nameof(AgentCommandHandlerService);
        }
    }
}
