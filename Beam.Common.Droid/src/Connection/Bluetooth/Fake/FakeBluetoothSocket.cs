using System;
using System.IO;
using System.Threading.Tasks;
using Beam.Common.Core.Connection.Bluetooth;

namespace Beam.Common.Droid.Connection.Bluetooth.Fake
{
    /// <summary>
    /// Fake connected socket: only RemoteDevice and Dispose can be used, and the other members
    /// throw NotImplementedException.
    /// </summary>
    public class FakeBluetoothSocket : IBluetoothSocket, IDisposable
    {
        public Stream InputStream => throw new NotImplementedException();

        public Stream OutputStream => throw new NotImplementedException();

        /// <summary>
        /// A new fake device is built on each read.
        /// </summary>
        public IBluetoothDevice RemoteDevice => new FakeBluetoothDevice();

        public void Dispose()
        {
        }

        public Task ConnectAsync()
        {
            throw new NotImplementedException();
        }

        public void Close()
        {
            throw new NotImplementedException();
        }
    }
}
