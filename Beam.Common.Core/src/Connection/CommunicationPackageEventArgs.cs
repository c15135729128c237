/*
 * Carries a single Packet to event handlers; the property is set only by the constructor.
 */
using System;
using Beam.Common.Core.Commands;

namespace Beam.Common.Core.Connection
{
    public class CommunicationPackageEventArgs : EventArgs
    {
        public CommunicationPackageEventArgs (Packet packet)
        {
            Packet = packet;
        }

        public Packet Packet { get; private set; }
    }
}
