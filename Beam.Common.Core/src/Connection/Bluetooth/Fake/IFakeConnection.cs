/*
 * Declares an OnReceivePacket event carrying CommunicationPackageEventArgs and a
 * FirePacketReceived method that takes a Packet.
 */
using System;
using Beam.Common.Core.Commands;

namespace Beam.Common.Core.Connection.Bluetooth.Fake
{
    public interface IFakeConnection
    {
        #region Events

        event EventHandler<CommunicationPackageEventArgs> OnReceivePacket;

        #endregion

        void FirePacketReceived(Packet packet);

    }
}
