/*
 * Picks the first screen. It shows the privacy policy until the agent settings record that it was
 * confirmed, and the startup view after that. Either screen is shown with the clear-back-stack
 * hint.
 */
using Beam.Agent.Core.ViewModels;
using Beam.Common.Core.Logs;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

namespace Beam.Agent.Core
{
    public class BeamAppStart : MvxNavigatingObject, IMvxAppStart
    {
        public void Start(object hint = null)
        {
            var logger = Mvx.Resolve<ILogger>();
            var appSettings = Mvx.Resolve<IAgentApplicationSettings>();
            if (!appSettings.PrivacyPolicyConfirmed)
            {
                logger.Debug("BeamAppStart -> No privacy policy confirmation. Show policy.");

                ShowViewModel<PrivacyPolicyViewModel>(true);
                // Returning here keeps the startup view from also being shown.
                return;
            }

            logger.Info("BeamAppStart -> Navigate to Startup view");
            ShowViewModel<StartupViewModel>(true);
        }
    }
}
