/*
 * Lets a handler refuse a packet through CanExecute; otherwise it starts the handling under
 * OnExecuteLocker, the same lock the per-request timeout continuation takes.
 */
using System.Threading.Tasks;
using Beam.Common.Core.Connection.Handshake;

namespace Beam.Common.Core.Commands
{
    public abstract class CommandHandlerBase
    {
        protected readonly object OnExecuteLocker = new object();

        public virtual CommandHandlerType Type => CommandHandlerType.Permanent;

        public abstract bool CanExecute(Packet packet);

        public virtual Task Execute(Packet packet)
        {
            if (!this.CanExecute(packet))
            {
                return Task.FromResult(true);
            }

            // The lock covers only the synchronous start of the returned task. It is released once
            // that task first awaits something unfinished, so only the synchronous parts of two
            // handlings are kept apart.
            lock (this.OnExecuteLocker)
            {
                return this.ExecuteWithPermissionErrorHandling(packet);
            }
        }

        protected abstract Task ExecuteWithPermissionErrorHandling(Packet packet);
    }
}
