/*
 * Holds the current version, the minimum supported version and a UserVersion string.
 */
using System;

namespace Beam.Common.Core.Connection.Handshake
{
    public interface IApplicationVersion
    {
        #region Properties

        Version Current { get; }

        Version MinimumSupported { get; }

        string UserVersion { get; }

        #endregion

    }
}
