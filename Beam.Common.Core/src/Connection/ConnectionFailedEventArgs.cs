/*
 * Bundles the details of a failed device connection for event handlers: the device, the version
 * check result and whether the agent lacked permissions, all fixed at construction.
 */
using System;
using Beam.Common.Core.Connection.Handshake;

namespace Beam.Common.Core.Connection
{
    public class ConnectionFailedEventArgs : EventArgs
    {
        public ConnectionFailedEventArgs (IDeviceDescription device, VersionValidationResult validationResult, bool noPermissionsOnAgent)
        {
            Device = device;
            ValidationResult = validationResult;
            NoPermissionsOnAgent = noPermissionsOnAgent;
        }

        public string DeviceName
        {
            get
            {
                // Yields an empty string rather than throwing when no device was supplied.
                return Device == null ? string.Empty : Device.Name;
            }
        }

        public IDeviceDescription Device { get; private set; }

        /// <summary>
        /// A missing validation result counts as valid, so only an explicit failed check reports
        /// false.
        /// </summary>
        public bool IsVersionValid => ValidationResult?.IsValid ?? true;

        public VersionValidationResult ValidationResult { get; }

        public bool NoPermissionsOnAgent { get; }
    }
}
