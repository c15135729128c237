/*
 * Runs async operations one after another. Each ChainAsyncOperation call continues from the
 * previously chained task under one lock. CancelChain cancels pending links and restarts the chain
 * from a completed task.
 */
namespace Beam.Common.Core.Helpers
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	public class AsyncOperationHelper : IAsyncOperationHelper
	{
		private readonly object _lockOperation = new object();
		private CancellationTokenSource _tokenSource;
		private Task _lastOperation = Task.FromResult(true);

		public AsyncOperationHelper()
		{
			_tokenSource = new CancellationTokenSource();
		}

		public CancellationToken Token
		{
			get
			{
				lock (_lockOperation)
					return _tokenSource.Token;
			}
		}

		public Task ChainAsyncOperation(Func<Task, Task> operation)
		{
			lock (_lockOperation)
			{
				// The continuation runs whether the previous link succeeded or failed, and it
				// receives that task. If the token is cancelled before the continuation starts,
				// the link ends cancelled.
				_lastOperation = _lastOperation.ContinueWith(operation, _tokenSource.Token).Unwrap();
				return _lastOperation;
			}
		}

		public void CancelChain()
		{
			lock (_lockOperation)
			{
				_tokenSource?.Cancel();
				_tokenSource = new CancellationTokenSource();
				_lastOperation = null;
				_lastOperation = Task.FromResult(true);
			}
		}
	}
}
