using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Beam.Agent.Core.SelfTest
{
    /// <summary>
    /// Runs the compatibility test chain over the five test items and combines their results.
    /// </summary>
    public interface ISelfTestManager
    {
        ITestItem PhoneBrandTestItem { get; }

        ITestItem SendSmsTestItem { get; }

        ITestItem SmsReadTestItem { get; }

        ITestItem SmsReceivedNotificationTestItem { get; }

        ITestItem SmsSentNotificationTestItem { get; }

        bool IsRunning { get; set; }

        /// <summary>
        /// If last user's LongRun operation was canceled,
        /// not all Chain run tests should be performed.
        /// </summary>
        bool AllChainWasCancelled { get; set; }

        Task RunTest(string phoneNumber, CancellationToken token);

        void Clear();

        /// <summary>
        /// Reduces the given items to a single overall result.
        /// </summary>
        CompatibilityTestResultEnum GetGeneralResult(IEnumerable<ITestItem> items);

        CompatibilityTestResultEnum GetGeneralResult();

        bool IsFailed(ITestItem item);

        bool IsPassed(ITestItem item);
    }
}
