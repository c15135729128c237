using System;

namespace Beam.Common.Core.Connection.Handshake
{
    /// <summary>
    /// Is thrown when the connection is rejected due to the lack of permissions
    /// </summary>
    public class LackPermissionsException : Exception
    {
        /// <summary>
        /// Thrown when the handshake passes but the remote agent refuses the connection for lack of
        /// permissions; the handler faults the handshake task with it.
        /// </summary>
        public LackPermissionsException()
        {
        }

        public LackPermissionsException(string message)
            : base(message)
        {
        }

        public LackPermissionsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
