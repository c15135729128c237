namespace Beam.Agent.Core.Utils
{
    /// <summary>
    /// Tells whether the connected client supports reading picture messages.
    /// </summary>
    public interface IFeatureVersionVerificator
    {
        bool HasReadingMmsSupport();
    }
}
