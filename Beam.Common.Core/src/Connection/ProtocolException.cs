/*
 * Signals a violation of the communication protocol, such as a command arriving out of order;
 * because it is a CommunicationException, handlers for that base also catch it.
 */
using System;
using Beam.Common.Core.Logs;

namespace Beam.Common.Core.Connection
{
    public class ProtocolException : CommunicationException
    {
        public ProtocolException()
        {
        }

        public ProtocolException(string message) : base(message)
        {
        }

        public ProtocolException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
