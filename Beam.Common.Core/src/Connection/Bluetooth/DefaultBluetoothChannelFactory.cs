/*
 * Creates a new BluetoothChannel on each Get call, passing in the logger and whatever
 * IConnectionStateBehavior the MvvmCross container resolves.
 */
using Beam.Common.Core.Logs;
using Cirrious.CrossCore;

namespace Beam.Common.Core.Connection.Bluetooth
{
	public class DefaultBluetoothChannelFactory:IBluetoothChannelFactory
	{
		public IBluetoothChannel Get(ILogger logger)
		{
		    IConnectionStateBehavior behavior;
		    // The boolean result is ignored, so the channel receives whatever TryResolve leaves in
		    // behavior.
		    Mvx.TryResolve(out behavior);
			return new BluetoothChannel(logger, behavior);
		}
	}
}
