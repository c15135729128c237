using System;

namespace Beam.Common.Core.Connection.Bluetooth
{
	/// <summary>
	/// Arguments passed for BondStateChanged event
	/// </summary>
	public class BondStateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BondStateChangedEventArgs"/> class.
		/// </summary>
		/// <param name="deviceDescription">Description for device which state has been changed</param>
		/// <param name="state">State for remote bluetooth device</param>
		/// <param name="prevState">Previous state of remote bluetooth device</param>
		public BondStateChangedEventArgs(IDeviceDescription deviceDescription, BondState state, BondState prevState)
		{
			// The new and previous bond states are both carried, so handlers can react to the
			// transition and not only to the final state.
			DeviceDescription = deviceDescription;
			State = state;
			PrevState = prevState;
		}

		/// <summary>
		/// Gets a value indicating device description object
		/// </summary>
		/// <value>
		/// <c>DeviceDescription</c> remote bluetooth device description
		/// </value>
		public IDeviceDescription DeviceDescription { get; private set; }

		/// <summary>
		/// Gets a value indicating current bond state
		/// </summary>
		/// <value>
		/// <c>State</c> current bond state
		/// </value>
		public BondState State { get; private set; }

		/// <summary>
		/// Gets a value indicating remote bluetooth device previous bond state
		/// </summary>
		/// <value>
		/// <c>PrevState</c> previous paired state
		/// </value>
		public BondState PrevState { get; private set; }
	}
}
