using System;
using System.Threading;

namespace Beam.Common.Core.Connection.Bluetooth
{
	/// <summary>
	/// Arguments passed for ChannelConnectionLost event
	/// </summary>
	public class ChannelConnectionLostEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ChannelConnectionLostEventArgs"/> class.
		/// </summary>
		/// <param name="token">Cancellation Token for all Tasks using inside the Channel</param>
		public ChannelConnectionLostEventArgs(CancellationToken token)
		{
			// The token belongs to the channel whose connection was lost; handlers can check it to
			// stop the tasks that ran on that channel.
			Token = token;
		}

		/// <summary>
		/// Gets a value indicating Token for Tasks using inside the Channel
		/// </summary>
		/// <value>
		/// <c>Token</c> 
		/// </value>
		public CancellationToken Token { get; private set; }
	}
}
