/*
 * Exception type that signals a failed operation, with constructors for no message, a message, or
 * a message plus an inner exception.
 */
namespace Beam.Common.Core
{
	using System;

	public class OperationFailedException : Exception
	{
		public OperationFailedException()
		{
		}

		public OperationFailedException(string message)
			: base(message)
		{
		}

		public OperationFailedException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
