/*
 * Exception that carries a VersionValidationResult. HandshakeHandlerBase catches it, passes it to
 * OnHandshakeFailed and then calls Reset.
 */
using System;
using Beam.Common.Core.Commands.Handshake;

namespace Beam.Common.Core.Connection.Handshake
{
    /// <summary>
    /// Is thrown when version in package is not supported
    /// </summary>
    public class IncompatibleVersionException : Exception
    {
        public IncompatibleVersionException(VersionValidationResult validationResult)
        {
            ValidationResult = validationResult;
        }

        /// <summary>
        /// Builds a result marked invalid with RemoteUpdateNeeded set to false.
        /// </summary>
        public IncompatibleVersionException(HandshakeCommand command, Version currentAppVersion)
        {
            ValidationResult = new VersionValidationResult
            {
                IsValid = false,
                RemoteUpdateNeeded = false
            };
        }

        public VersionValidationResult ValidationResult { get; private set; }

        /// <summary>
        /// Writes into the result object the exception holds, so anyone already holding
        /// ValidationResult sees the name.
        /// </summary>
        public void SetRemoteDeviceName(string name)
        {
            ValidationResult.RemoteDeviceName = name;
        }
    }
}
