/*
 * Exposes Current and MinimumSupported versions and validates a remote application's Version,
 * producing a VersionValidationResult.
 */
using System;

namespace Beam.Common.Core.Connection.Handshake
{
    public interface IVersionValidator
    {
        #region Properties

        Version Current { get; }

        Version MinimumSupported { get; }

        #endregion

        #region Methods

        VersionValidationResult ValidateApplicationVersion(Version remoteAppVersion);

        #endregion

    }
}
