/*
 * A broadcast receiver that also raises BondStateChangedEvent with bond state change arguments.
 */
using System;
using Beam.Common.Core.Utilities;

namespace Beam.Common.Core.Connection
{
    public interface IBondStateChangedBroadcastReceiver : IBroadcastReceiver
    {
        event EventHandler<Bluetooth.BondStateChangedEventArgs> BondStateChangedEvent;
    }
}
