/*
 * Abstract source of handshake protocol states, from which subclasses supply the None, request,
 * granted and disconnect states.
 */
namespace Beam.Common.Core.Connection.Handshake
{
	public abstract class ProtocolStateFactoryBase
	{
		public abstract ProtocolStateBase GetNoneState();

		public abstract ProtocolStateBase GetConnectionRequestState();

		public abstract ProtocolStateBase GetConnectionGrantedState();

		public abstract ProtocolStateBase GetDisconnectRequestState();

		/// <summary>
		/// The one concrete method here, which builds a new terminate state on each call.
		/// </summary>
		public ProtocolStateBase GetTerminateState() { return new ConnectionTerminateState(null, null);}
	}
}
