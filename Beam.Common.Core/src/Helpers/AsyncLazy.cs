/*
 * Defers an asynchronous computation until it is first awaited or started, runs it once and shares
 * the resulting task. Start, GetAwaiter and the debugger state property all read that same lazily
 * created task.
 */
namespace Beam.Common.Core.Helpers
{
	using System;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;

	public class AsyncLazy<T>
	{
		private readonly Lazy<Task<T>> _instance;

		public AsyncLazy(Func<T> factory)
		{
			// The synchronous factory runs on the thread pool. The task factory below runs on
			// whichever thread first touches Value, up to its first await.
			_instance = new Lazy<Task<T>>(() => Task.Run(factory));
		}

		public AsyncLazy(Func<Task<T>> factory)
		{
			_instance = new Lazy<Task<T>>(factory);
		}

		public LazyState GetStateForDebugger
		{
			get
			{
				if (_instance.IsValueCreated == false)
					return LazyState.NotStarted;

				// A faulted or cancelled task also counts as completed here.
				if (_instance.Value.IsCompleted == false)
					return LazyState.Executing;

				return LazyState.Completed;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TaskAwaiter<T> GetAwaiter()
		{
			return _instance.Value.GetAwaiter();
		}

		public void Start()
		{
			Task<T> _ = _instance.Value;
		}
	}
}
