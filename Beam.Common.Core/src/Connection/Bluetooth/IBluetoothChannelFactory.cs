/*
 * Creates an IBluetoothChannel from a given ILogger through Get.
 */
using Beam.Common.Core.Logs;

namespace Beam.Common.Core.Connection.Bluetooth
{
    public interface IBluetoothChannelFactory
    {
        IBluetoothChannel Get(ILogger logger);
    }
}
