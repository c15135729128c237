/*
 * Declares two parameterless events, one for visibility changes and one for Bluetooth status
 * changes.
 */
using System;

namespace Beam.Common.Core.Connection.Bluetooth.Fake
{
    public interface IFakeBluetoothAdapter
    {
        #region Events

        event Action VisibilityChanged;

        event Action BluetoothStatusChanged;

        #endregion

    }
}
