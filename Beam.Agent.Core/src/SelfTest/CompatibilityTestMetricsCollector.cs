/*
 * Builds one flat string dictionary that describes a compatibility self-test run and sends it as a
 * single "compatibility.test" metrics event. ReportTestResults starts the dictionary with the
 * lowercased package name, the device manufacturer and an overall result word. It then appends the
 * key/value pairs reported by five test items held by the self-test manager, lowercasing each key
 * and value. Keys are inserted with Dictionary.Add, so a key repeated across items throws before
 * Track is reached and nothing is sent.
 */
using System;
using System.Collections.Generic;
using Beam.Agent.Core.Utils;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Core.SelfTest
{
    public class CompatibilityTestMetricsCollector : ICompatibilityTestMetricsCollector
    {
        private readonly ISelfTestManager _manager;
        private readonly IAgentApplicationSettings _settings;
        private readonly ISystemInfo _systemInfo;
        private readonly IMetrics _metrics;

        public CompatibilityTestMetricsCollector(ISelfTestManager manager, IAgentApplicationSettings settings, ISystemInfo systemInfo, IMetrics metrics)
        {
            _manager = manager;
            _settings = settings;
            _systemInfo = systemInfo;
            _metrics = metrics;
        }

        public void ReportTestResults()
        {
            // Maps the manager's general result enum to a lowercase word; any value other than
            // Failed, Passed or PartlyPassed becomes "unknown".
            var overalResult = GetOveralResult();
            var result = new Dictionary<string, string>()
            {
                {"app.package.name", _systemInfo.AppPackageName?.ToLower()},
                {"phone.brand", _systemInfo.DeviceManufacturer},
                {"overal.result", overalResult}
            };

            //Collect all test cases and their results
            SerializeTestItemResult(result, _manager.PhoneBrandTestItem);
            SerializeTestItemResult(result, _manager.SendSmsTestItem);
            SerializeTestItemResult(result, _manager.SmsSentNotificationTestItem);
            SerializeTestItemResult(result, _manager.SmsReceivedNotificationTestItem);
            SerializeTestItemResult(result, _manager.SmsReadTestItem);

            _metrics.Track("compatibility.test", result);
        }

        private string GetOveralResult()
        {
            var result =_manager.GetGeneralResult();
            string retVal;
            switch (result)
            {
                case CompatibilityTestResultEnum.Failed:
                    retVal = "failed";
                    break;
                case CompatibilityTestResultEnum.Passed:
                    retVal = "passed";
                    break;
                case CompatibilityTestResultEnum.PartlyPassed:
                    retVal = "partlypassed";
                    break;
                default:
                    retVal = "unknown";
                    break;
            }
            
            return retVal;
        }

        private void SerializeTestItemResult(Dictionary<string, string> result, ITestItem item)
        {
            var itemsProps = item.GetSerializedResult();
            foreach (var pair in itemsProps)
            {
                // Lowercasing turns bool text such as "True" into "true"; a null value stays null
                // through ?.; and two keys differing only by case, e.g. "Phone.Brand" and
                // "phone.brand", collide here and Add throws.
                result.Add(pair.Key.ToLower(), pair.Value?.ToLower());
            }
        }
    }
}
