/*
 * Sends analytics events through App Center Analytics. Each event carries whether the device is
 * registered as a test device and the device manufacturer, unless the caller already supplied
 * those keys. The one-argument Track forwards to the dictionary overload with null.
 */
using System.Collections.Generic;
using System.Linq;
using Beam.Agent.Core;
using Beam.Agent.Core.Utils;
using Beam.Common.Core.Logs;
using Microsoft.AppCenter.Analytics;

namespace Beam.Agent.Droid.Metrics
{
    public class Metrics : IMetrics
    {
        private readonly ISystemInfo _systemInfo;
        private readonly IAgentApplicationSettings _settings;

        public Metrics(ISystemInfo systemInfo, IAgentApplicationSettings settings)
        {
            _systemInfo = systemInfo;
            _settings = settings;
        }

        public bool IsTestDevice => _settings.IsRegisteredAsTestDevice;

        public void Track(string eventKey)
        {
            Track(eventKey, null);
        }

        /// <summary>
        /// Fills the caller's dictionary in place, so a dictionary passed in still holds the added
        /// test.device and phone.brand keys after the call. A null argument gets a fresh dictionary
        /// instead.
        /// </summary>
        public void Track(string eventKey, Dictionary<string, string>? keyValue)
        {
            if (keyValue == null)
            {
                keyValue = new Dictionary<string, string>();
            }

            // Keys the caller set win: a caller passing test.device=true keeps that value even on
            // a non-test device. The flag is lowercased, so True becomes "true".
            if (!keyValue.ContainsKey("test.device"))
            {
                keyValue.Add("test.device", _settings.IsRegisteredAsTestDevice.ToString().ToLower());
            }

            if (!keyValue.ContainsKey("phone.brand"))
            {
                keyValue.Add("phone.brand", _systemInfo.DeviceManufacturer);
            }

            Analytics.TrackEvent(eventKey, keyValue);
        }

        private static string ToDebugString<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
        {
            return "{" + string.Join(",", dictionary.Select(kv => kv.Key + "=" + kv.Value).ToArray()) + "}";
        }
    }
}
