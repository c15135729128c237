/*
 * Permissions screen that waits for the user to grant permissions, for example in the app settings
 * opened by OpenApplicationSettingsCommand. On each resume, once all permissions are held, it
 * clears the no-permissions notification and initializes the untrusted services. It then moves to
 * the startup view with a cleared back stack.
 */
using System.Threading.Tasks;
using Beam.Agent.Core.Services;
using Cirrious.MvvmCross.ViewModels;

namespace Beam.Agent.Core.ViewModels
{
    public class PermissionsViewModel : AgentBaseViewModel
    {
        private readonly INotificationManager _notificationManager;
        private readonly IServiceInitializer _serviceInitializer;

        private IMvxCommand _openApplicationSettings;

        public PermissionsViewModel(IPermissionManager permissionManager, 
            INotificationManager notificationManager,
            IServiceInitializer serviceInitializer) : base(permissionManager, serviceInitializer)
        {
            _notificationManager = notificationManager;
            _serviceInitializer = serviceInitializer;
        }

        public IMvxCommand OpenApplicationSettingsCommand
        {
            get { return _openApplicationSettings ?? (_openApplicationSettings = new MvxCommand(OpenSettings)); }
        }

        /// <summary>
        /// Replaces the base resume entirely, so the base redirect and permission prompt do not run
        /// on this screen.
        /// </summary>
        public override void OnResume()
        {
            if (PermissionManager.HasAllPermissions())
            {
                _notificationManager.ClearNotification(NotificationType.NoPermissions);
                _serviceInitializer.InitializeUntrustedServices();
                ShowViewModel<StartupViewModel>(true);
            }
        }

        /// <summary>
        /// Returns an already completed task without checking permissions.
        /// </summary>
        protected override Task EnsureAllPermissions()
        {
            return Task.FromResult(true);
        }

        private void OpenSettings()
        {
            PermissionManager.ShowAppSettings();
        }
    }
}
