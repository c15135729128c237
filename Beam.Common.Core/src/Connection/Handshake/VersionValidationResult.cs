namespace Beam.Common.Core.Connection.Handshake
{
    /// <summary>
    /// Result of the remote application version validation
    /// </summary>
    public class VersionValidationResult
    {
        /// <summary>
        /// RemoteDeviceName is set afterwards, for example through
        /// IncompatibleVersionException.SetRemoteDeviceName.
        /// </summary>
        public bool IsValid { get; set; }
        public string RemoteDeviceName { get; set; }
        public bool RemoteUpdateNeeded { get; set; }
    }
}
