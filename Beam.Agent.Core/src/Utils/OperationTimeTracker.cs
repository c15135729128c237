/*
 * Times one operation from construction to Dispose and then tracks a single metric under the given
 * key. The metric carries any extra tags plus duration, a success flag and a test-device flag.
 * Call MarkAsSuccessfull before disposal, or "successful" is reported as false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Core.Utils
{
    public class OperationTimeTracker : IDisposable
    {
        private readonly string _key;
        private readonly IMetrics _metrics;
        private readonly Dictionary<string, string> _additionalMetrics = new Dictionary<string, string>();
        private readonly Stopwatch _watch;
        private bool _successfull;

        public OperationTimeTracker(IMetrics metrics, string key)
        {
            _metrics = metrics;
            _key = key;
            _successfull = false;
            _watch = new Stopwatch();
            _watch.Start();
        }

        public void AddMetric(string key, string value)
        {
            // Dictionary.Add throws on a repeated key, and that includes the three keys Dispose
            // adds itself.
            _additionalMetrics.Add(key, value);
        }

        public void MarkAsSuccessfull()
        {
            _successfull = true;
        }

        /// <summary>
        /// Dispose is meant to run once; a second call would add the same keys again and throw.
        /// </summary>
        public void Dispose()
        {
            _watch.Stop();
            _additionalMetrics.Add("operation.time.ms", _watch.ElapsedMilliseconds.ToString());
            _additionalMetrics.Add("successful", _successfull.ToString().ToLower());
            _additionalMetrics.Add("test.device", _metrics.IsTestDevice.ToString().ToLower());
            _metrics.Track(_key, _additionalMetrics);
        }
    }
}
