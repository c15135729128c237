/*
 * Tracks whether any CreationScope is alive through a process-wide counter. Each instance
 * increments it on construction and decrements it on Dispose, so nested scopes stay active until
 * the outermost one is disposed.
 */
namespace Beam.Common.Core.Helpers
{
	using System;
	using System.Threading;

	public class CreationScope : IDisposable
	{
		private static int _creationScopeCounter;

		public CreationScope()
		{
			Interlocked.Increment(ref _creationScopeCounter);
		}

		public static bool InTheCreationScope
		{
			get { return _creationScopeCounter > 0; }
		}

		public void Dispose()
		{
			// Every call decrements, so each instance must be disposed exactly once to keep the
			// count balanced.
			Interlocked.Decrement(ref _creationScopeCounter);
		}
	}
}
