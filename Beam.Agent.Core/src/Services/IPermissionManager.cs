using System.Threading.Tasks;

namespace Beam.Agent.Core.Services
{
    /// <summary>
    /// Checks and requests runtime permissions and shows or clears the no-permissions notification.
    /// </summary>
    public interface IPermissionManager
    {
        /// <summary>
        /// Request the with the highest access rights and notifies user if result is negative
        /// </summary>
        Task<bool> EnsureAllPermissonsGranted();

        /// <summary>
        /// Returns true if all permissions are granted, false if at least one permission is not granted
        /// </summary>
        bool HasAllPermissions();

        void ShowAppSettings();

        void NotifyAboutLackOfPermissions();

        void ClearNotification();
    }
}
