using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Connection.Bluetooth;

namespace Beam.Agent.Core.Connection.Bluetooth
{
    /// <summary>
    /// Waits for an incoming Bluetooth socket until one connects or the token is cancelled.
    /// </summary>
    public interface IIncommingConnectionSocketProvider
    {
        Task<IBluetoothSocket> ListenForIncommingConnections(CancellationToken token);

        void Close();
    }
}
