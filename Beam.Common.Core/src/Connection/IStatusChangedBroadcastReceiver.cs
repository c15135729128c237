/*
 * A broadcast receiver that raises StatusChangedEvent with plain EventArgs.
 */
using System;
using Beam.Common.Core.Utilities;

namespace Beam.Common.Core.Connection
{
    public interface IStatusChangedBroadcastReceiver : IBroadcastReceiver
    {
        event EventHandler StatusChangedEvent;
    }
}
