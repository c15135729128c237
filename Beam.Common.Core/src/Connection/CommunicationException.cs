/*
 * Defines the base exception for communication failures; its three standard constructors forward
 * message and inner exception to Exception, and ProtocolException derives from it.
 */
using System;

namespace Beam.Common.Core.Connection
{
    public class CommunicationException : Exception
    {
        public CommunicationException ()
        {
        }

        public CommunicationException (string message) : base(message)
        {
        }

        public CommunicationException (string message, Exception inner) : base(message, inner)
        {
        }
    }
}
