using System.Threading.Tasks;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Bluetooth;

namespace Beam.Agent.Core.Connection.Bluetooth
{
    /// <summary>
    /// Agent side of the Bluetooth link; it listens for the client and writes response packets.
    /// </summary>
    public interface IAgentConnectionManager : IConnectionManager
    {
        Task ListenForIncomingConnections();

        void CancelListenForIncomingConnections();
   
        void Clear();

        /// <summary>
        /// Returns whether the packet was written.
        /// </summary>
        Task<bool> WriteCommand(Packet packet);

        void TerminateConnection();
    }
}
