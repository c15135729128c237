using System;

namespace Beam.Common.Core.Connection.Bluetooth
{
	/// <summary>
	/// Service identity shared by both ends; the phone and desktop sides must use the same UUID to
	/// find each other's channel.
	/// </summary>
	public class ChannelInfo
	{
		/// <summary>
		/// The uuid for the Bluetooth channel between Mobile Device and Desktop Agent
		/// </summary>
		public const string ChannelUuid = "a0a1bbca-6797-4028-a9da-9189ba8c9ede";

		// ReSharper disable once InconsistentNaming
		public static readonly Guid ChannelGuid = Guid.Parse(ChannelUuid);

		/// <summary>
		/// Name under which the channel service is published.
		/// </summary>
		public const string Name = "Beam";
	}
}
