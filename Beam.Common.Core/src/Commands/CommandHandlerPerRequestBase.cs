/*
 * Gives every client handler that sends its own request a SendCommand method, reachable through
 * ICommandHandlerPerRequest.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Beam.Common.Core.Commands
{
    public abstract class CommandHandlerPerRequestBase : ClientCommandHandlerBase, ICommandHandlerPerRequest
    {
        public abstract Task SendCommand(CancellationToken token);
    }
}
