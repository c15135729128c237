/*
 * Lets code start a per-request handler's send without knowing its generic result type.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Beam.Common.Core.Commands
{
    public interface ICommandHandlerPerRequest
    {
        Task SendCommand(CancellationToken token);
    }
}
