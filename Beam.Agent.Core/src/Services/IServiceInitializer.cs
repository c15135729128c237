namespace Beam.Agent.Core.Services
{
    /// <summary>
    /// Untrusted and trusted services are initialized separately.
    /// </summary>
    public interface IServiceInitializer
    {
        /// <summary>
        /// Must be called after turning off bluetooth and disconnecting from client
        /// </summary>
        void Clear();

        void Destroy();

        void InitializeUntrustedServices();

        void InitializeTrustedServices();
    }
}
