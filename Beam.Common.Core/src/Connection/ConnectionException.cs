/*
 * Defines an exception for connection failures, with the three standard constructors passing
 * message and inner exception straight to Exception.
 */
using System;

namespace Beam.Common.Core.Connection
{
    public class ConnectionException : Exception
    {
        public ConnectionException ()
        {
        }

        public ConnectionException (string message) : base(message)
        {
        }

        public ConnectionException (string message, Exception inner) : base(message, inner)
        {
        }
    }
}
