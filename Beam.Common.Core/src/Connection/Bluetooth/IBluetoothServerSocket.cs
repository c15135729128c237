/*
 * A disposable listening socket: each AcceptAsync call yields a connected IBluetoothSocket, and
 * Close is separate.
 */
using System;
using System.Threading.Tasks;

namespace Beam.Common.Core.Connection.Bluetooth
{
    public interface IBluetoothServerSocket : IDisposable
    {
        #region Method

        Task<IBluetoothSocket> AcceptAsync();

        void Close();

        #endregion
    }
}
