/*
 * Base view model for agent screens that ties the activity lifecycle to a permission check and
 * service initialization. On each resume it waits briefly and checks permissions: the first check
 * asks for every permission, and later checks only read the current state. When permissions are
 * granted, it initializes the untrusted services. A denial is kept in HasPermissions, so the next
 * resume goes to the permissions screen, and OnStop resets it to unknown. Navigation can ask for a
 * cleared back stack through a bundle keyed by ClearBackStack.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Beam.Agent.Core.Services;
using Beam.Common.Core;
using Cirrious.MvvmCross.ViewModels;

namespace Beam.Agent.Core.ViewModels
{
    public class AgentBaseViewModel : MvxViewModel, IActivityLifecycle
    {
        public const string ClearBackStack = "ClearBackStack";

        private readonly IServiceInitializer _serviceInitializer;

        private IMvxCommand _backCommand;
        private IMvxCommand _showSettingsCommand;

        /// <summary>
        /// Set after the first check, so later checks only query HasAllPermissions instead of
        /// prompting again.
        /// </summary>
        private bool _ensureAllPermissionsOnce;

        public AgentBaseViewModel(IPermissionManager permissionManager, IServiceInitializer serviceInitializer)
        {
            _serviceInitializer = serviceInitializer;
            PermissionManager = permissionManager;
        }

        public IMvxCommand BackCommand
        {
            get { return _backCommand ?? (_backCommand = new MvxCommand(Back)); }
        }

        public IMvxCommand ShowSettingsCommand
        {
            get
            {
                return _showSettingsCommand ?? (_showSettingsCommand = new MvxCommand(ShowSettings));
            }
        }

        protected IPermissionManager PermissionManager { get; private set; }

        /// <summary>
        /// Null means unknown; true or false holds the result of the last check.
        /// </summary>
        protected bool? HasPermissions { get; set; }

        public virtual async void OnResume()
        {
            // A false left by an earlier resume, for example after the user denied the prompt,
            // sends the user to the permissions screen. It is reset to null so the redirect
            // happens once.
            if (HasPermissions == false)
            {
                HasPermissions = null;
                ShowViewModel<PermissionsViewModel>(true);
                return;
            }

            await EnsureAllPermissions();

            if (HasPermissions == true)
            {
                _serviceInitializer.InitializeUntrustedServices();
            }
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
            HasPermissions = null;
        }

        public virtual void OnDestroy()
        {
        }

        protected void ShowViewModel<TViewModel>(bool clearBackStack) where TViewModel : MvxViewModel
        {
            if (clearBackStack)
            {
                // The presence of the dictionary key is what marks the request.
                var backStackHint = new Dictionary<string, string> { { ClearBackStack, string.Empty } };
                var bundle = new MvxBundle(backStackHint);
                ShowViewModel<TViewModel>(null, bundle);
                return;
            }

            ShowViewModel<TViewModel>();
        }

        protected virtual void Back()
        {
            Close(this);
        }

        protected virtual void OnServiceInitialized()
        {
        }

        protected virtual async Task EnsureAllPermissions()
        {
            await Task.Delay(300);

            // The first call prompts through EnsureAllPermissonsGranted; every later call only
            // reads the current state.
            HasPermissions = _ensureAllPermissionsOnce 
                ? PermissionManager.HasAllPermissions() 
                : await PermissionManager.EnsureAllPermissonsGranted();
            _ensureAllPermissionsOnce = true;

            if (HasPermissions.Value)
            {
                EnsureInitialized();
            }
            else
            {
                PermissionManager.NotifyAboutLackOfPermissions();
            }
        }

        private void ShowSettings()
        {
            ShowViewModel<SettingsViewModel>();
        }

        private void EnsureInitialized()
        {
            PermissionManager.ClearNotification();
            _serviceInitializer.InitializeUntrustedServices();

            OnServiceInitialized();
        }
    }
}
