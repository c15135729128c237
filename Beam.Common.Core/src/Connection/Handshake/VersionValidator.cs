/*
 * Checks a remote application version against the minimum supported version from the injected
 * IApplicationVersion and reports the outcome as a VersionValidationResult.
 */
using System;

namespace Beam.Common.Core.Connection.Handshake
{
public class VersionValidator : IVersionValidator
    {
        private readonly IApplicationVersion _version;
		
        public VersionValidator(IApplicationVersion version)
        {
            _version = version;
        }

        public Version Current
        {
            get { return _version.Current; }
        }

        public Version MinimumSupported
        {
            get { return _version.MinimumSupported; }
        }

        /// <summary>
        /// Equal to the minimum counts as valid. With a minimum of 1.3.0, the remote version 1.3.0
        /// is valid, while 1.2.0 fails the first test and yields IsValid false with
        /// RemoteUpdateNeeded true.
        /// </summary>
        public VersionValidationResult ValidateApplicationVersion(Version remoteAppVersion)
        {
            // In case remote app version >= min supported version
            if (remoteAppVersion >= _version.MinimumSupported)
            {
                return new VersionValidationResult
                       {
                           IsValid = true,
                           RemoteUpdateNeeded = false
                       };
            }

            return new VersionValidationResult
                     {
                         IsValid = false,
                         RemoteUpdateNeeded = remoteAppVersion < _version.MinimumSupported
                     };
        }
    }
}
