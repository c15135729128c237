/*
 * Privacy policy screen. OkCommand stores the confirmation in the agent settings and moves to the
 * startup view, passing the clear-back-stack hint. Resuming after confirmation goes straight to
 * the startup view.
 */
using System.Threading.Tasks;
using Beam.Agent.Core.Services;
using Cirrious.MvvmCross.ViewModels;

namespace Beam.Agent.Core.ViewModels
{
    public class PrivacyPolicyViewModel : AgentBaseViewModel
    {
        private readonly IAgentApplicationSettings _settings;

        private IMvxCommand _acceptButtonCommand;

        public PrivacyPolicyViewModel(IPermissionManager permissionManager, 
            IServiceInitializer serviceInitializer,
            IAgentApplicationSettings settings) : base(permissionManager, serviceInitializer)
        {
            _settings = settings;
        }

        public IMvxCommand OkCommand
        {
            get
            {
                return _acceptButtonCommand ?? (_acceptButtonCommand = new MvxCommand(OkClicked)); 
            }
        }

        /// <summary>
        /// Replaces the base resume, so no permission check runs while the policy is shown.
        /// </summary>
        public override void OnResume()
        {
            if (_settings.PrivacyPolicyConfirmed)
            {
                ShowViewModel<StartupViewModel>(true);
            }
        }

        protected override Task EnsureAllPermissions()
        {
            return Task.FromResult(true);
        }

        private void OkClicked()
        {
            _settings.PrivacyPolicyConfirmed = true;
            ShowViewModel<StartupViewModel>(true);
        }
    }
}
