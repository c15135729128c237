/*
 * Decides whether the client SDK version in settings is at least 0.0.53. It caches the answer
 * against the last version string, so parsing happens only when the setting changes.
 */
using System;

namespace Beam.Agent.Core.Utils
{
    public class FeatureVersionVerificator : IFeatureVersionVerificator
    {
        private readonly IAgentApplicationSettings _settings;
        private readonly Version _mmsSupport = Version.Parse("0.0.53");
        private string _lastClientVersion = string.Empty;
        private bool _lastHasMmsSupportResult;

        public FeatureVersionVerificator(IAgentApplicationSettings settings)
        {
            _settings = settings;
        }

        public bool HasReadingMmsSupport()
        {
            if (string.IsNullOrEmpty(_settings.ClientSdkVersion))
                return false;

            if (!string.IsNullOrEmpty(_lastClientVersion) && _lastClientVersion == _settings.ClientSdkVersion)
            {
                return _lastHasMmsSupportResult;
            }

            // Version components compare numerically: "0.0.9" is below "0.0.53" because 9 < 53,
            // while "0.1" is above it. A string that Version cannot parse throws here, before the
            // cache fields are updated.
            Version clientSdkVersion = new Version(_settings.ClientSdkVersion);

            _lastClientVersion = _settings.ClientSdkVersion;

            _lastHasMmsSupportResult = clientSdkVersion >= _mmsSupport;

            return _lastHasMmsSupportResult;
        }
    }
}
