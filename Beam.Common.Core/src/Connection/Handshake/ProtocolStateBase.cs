/*
 * Abstract handshake protocol state: each subclass reports its HandshakeState and, given a
 * command, returns the state to move to.
 */
using Beam.Common.Core.Commands.Handshake;
using Beam.Common.Core.Logs;

namespace Beam.Common.Core.Connection.Handshake
{
	public abstract class ProtocolStateBase
	{
		public abstract HandshakeState State { get; }

		protected ProtocolStateBase(ProtocolStateFactoryBase stateFactory, ILogger logger)
		{
			StateFactory = stateFactory;
			Logger = logger;
		}

		protected ProtocolStateFactoryBase StateFactory { get; private set; }

		protected ILogger Logger { get; private set; }

		/// <summary>
		/// HandshakeHandlerBase replaces its current state with the result and treats exceptions
		/// thrown here as handshake failures.
		/// </summary>
		public abstract ProtocolStateBase GetNextState(HandshakeCommand command);
	}
}
