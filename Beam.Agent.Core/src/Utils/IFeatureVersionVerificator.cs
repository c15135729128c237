namespace Beam.Agent.Core.Utils
{
    /// <summary>
    /// Tells whether this device supports reading picture messages.
    /// </summary>
    public interface IFeatureVersionVerificator
    {
        bool HasReadingMmsSupport();
    }
}
