/*
 * Marks an operation as busy for the lifetime of a using block. The constructor saves the previous
 * busy flag and sets it; Dispose reports the elapsed milliseconds and restores the saved flag.
 * Because the flag is restored rather than cleared, nested scopes keep the target busy until the
 * outermost scope ends.
 */
using System;
using System.Diagnostics;

namespace Beam.Common.Core.Helpers
{
    public class LongOperationScope : IDisposable
    {
        private readonly ILongOperation _target;
        private readonly Stopwatch _watch;
        private readonly bool _initialBusyState;

        public LongOperationScope(ILongOperation target)
        {
            _initialBusyState = target.IsBusy;
            _target = target;
            _target.IsBusy = true;
            _watch = new Stopwatch();
            _watch.Start();
        }

        public void Dispose()
        {
            _watch.Stop();
            _target.SetOperationTime(_watch.ElapsedMilliseconds);
            _target.IsBusy = _initialBusyState;
        }
    }
}
