/*
 * Keeps a process-wide list of broadcast receivers so that ClearResources can unregister them all
 * together.
 */
namespace Beam.Common.Core.Utilities
{
	using System.Collections.Generic;

	public class BroadcastReceiverHandler
	{
		private static readonly List<IBroadcastReceiver> BroadcastReceivers = new List<IBroadcastReceiver>();

		public static void Add(IBroadcastReceiver broadcastReceiver)
		{
			BroadcastReceivers.Add(broadcastReceiver);
		}

		public static void ClearResources()
		{
			// Receivers are unregistered in the order they were added. If one throws, the rest
			// stay registered and the list is not cleared.
			foreach (var broadcastReceiver in BroadcastReceivers)
			{
				broadcastReceiver.UnRegisterBroadcastReceiver();
			}
			BroadcastReceivers.Clear();
		}
	}
}
