namespace Beam.Common.Core.Services
{
    /// <summary>
    /// Marker for the service that routes incoming packets; it works through its constructor alone.
    /// </summary>
    public interface ICommandListenerService
    {
    }
}
