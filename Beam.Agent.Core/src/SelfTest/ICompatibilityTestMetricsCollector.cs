namespace Beam.Agent.Core.SelfTest
{
    /// <summary>
    /// Sends collected compatibility test results.
    /// </summary>
    public interface ICompatibilityTestMetricsCollector
    {
        void ReportTestResults();
    }
}
