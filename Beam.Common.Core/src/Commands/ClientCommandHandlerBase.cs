/*
 * Routes each packet that a handler accepts by its NoPermissions flag. Flagged packets go to a
 * synchronous hook that does nothing unless overridden; all other packets go to the async
 * OnExecute.
 */
using System.Threading.Tasks;

namespace Beam.Common.Core.Commands
{
    public abstract class ClientCommandHandlerBase : CommandHandlerBase
    {
        protected override async Task ExecuteWithPermissionErrorHandling(Packet packet)
        {
            if (packet.NoPermissions)
            {
                this.OnNoPermissionsOnAgent(packet);
            }
            else
            {
                await this.OnExecute(packet);
            }
        }

        protected abstract Task OnExecute(Packet packet);

        protected virtual void OnNoPermissionsOnAgent(Packet packet)
        {
        }
    }
}
