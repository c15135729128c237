/*
 * A disposable socket with separate input and output streams and a remote IBluetoothDevice, plus
 * ConnectAsync and Close.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Beam.Common.Core.Connection.Bluetooth
{
    public interface IBluetoothSocket : IDisposable
    {
        #region Properties

        Stream InputStream { get; }

        Stream OutputStream { get; }

        IBluetoothDevice RemoteDevice { get; }

        #endregion

        #region Method

        Task ConnectAsync();

        void Close();

        #endregion

    }
}
