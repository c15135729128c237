/*
 * Runs the handshake over an IBluetoothConnection asynchronously and yields a HandshakeState; the
 * token cancels it, and Reset is separate.
 */
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Connection.Bluetooth;

namespace Beam.Common.Core.Connection.Handshake
{
    public interface IHandshakeHandler
    {
        #region Methods

        Task<HandshakeState> DoHandshake(IBluetoothConnection connection, CancellationToken token);

        void Reset();

        #endregion
    }
}
