/*
 * Returns log paths for a logger and turns file logging on or off.
 */
using System.Collections.Generic;

namespace Beam.Common.Core.Logs
{
    public interface IFileLoger
    {
        List<string> GetLogPath(ILogger logger);


        void SetEnabledLogging(bool enabled);

    }
}
