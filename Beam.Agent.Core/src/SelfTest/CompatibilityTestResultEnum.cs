namespace Beam.Agent.Core.SelfTest
{
    /// <summary>
    /// Numeric values are fixed because results are stored in application settings; Unknown (0) is
    /// the default before a test has run.
    /// </summary>
    public enum CompatibilityTestResultEnum
    {
        Unknown = 0,
        Passed = 1,
        PartlyPassed = 2,
        Failed = 3
    }
}
