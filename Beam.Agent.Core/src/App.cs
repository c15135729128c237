/*
 * Registers BeamAppStart as the MvvmCross app start during initialization, and logs the step
 * through the resolved ILogger.
 */
using Beam.Common.Core.Logs;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

namespace Beam.Agent.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            var logger = Mvx.Resolve<ILogger>();
            logger.Info("App -> Register startup view...");
            RegisterAppStart(new BeamAppStart());
        }
    }
}
