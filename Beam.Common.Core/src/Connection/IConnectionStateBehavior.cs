/*
 * Started with a cancellation token and stopped explicitly. It signals loss through
 * OnConnectionLost, an Action event with no arguments.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Beam.Common.Core.Connection
{
    public interface IConnectionStateBehavior
    {
        event Action OnConnectionLost;

        Task Start(CancellationToken token);

        void Stop();
    }
}
