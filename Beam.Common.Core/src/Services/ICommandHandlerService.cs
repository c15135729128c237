using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Sms;

namespace Beam.Common.Core.Services
{
    /// <summary>
    /// Command handling service - this service receives the responses to a request that has been send off. 
    /// Then it invokes the request associated with the response.
    /// </summary>
    public interface ICommandHandlerService
    {
        #region Methods

        /// <summary>
        /// Entry point for every received packet, matched to a registered executor.
        /// </summary>
        void PackageReceived(Packet packet);

        void RegisterExecutor(CommandHandlerBase handlerBase);

        /// <summary>
        /// Registers before sending so a fast response finds its handler.
        /// </summary>
        Task RegisterExecutorAndSendCommandAsync(CommandHandlerPerRequestBase handlerBase, CancellationToken token);

        /// <summary>
        /// Drops registered executors.
        /// </summary>
        void ClearResources();

        #endregion
    }
}
