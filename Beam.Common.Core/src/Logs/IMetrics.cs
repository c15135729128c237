/*
 * Tracks named events, optionally with string key-value data, and reports whether this is a test
 * device.
 */
using System.Collections.Generic;

namespace Beam.Common.Core.Logs
{
    public interface IMetrics
    {
        #region Properties

        bool IsTestDevice { get; }

        #endregion

        #region Methods

        void Track(string eventKey);

        void Track(string eventKey, Dictionary<string, string> keyValue);

        #endregion
    }
}
