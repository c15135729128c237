/*
 * Builds a new AgentSmsSender on each call, resolving its three dependencies from the MvvmCross
 * container at that moment.
 */
using Cirrious.CrossCore;
using Beam.Common.Core.Logs;
using Beam.Agent.Core.SelfTest;

namespace Beam.Agent.Core.SmsHandler
{
    public class AgentSmsSenderFactory : IAgentSmsSenderFactory
    {
        public IAgentSmsSender CreateAgentSmsSender()
        {
            return new AgentSmsSender(Mvx.Resolve<IAndroidSmsManagerWrapper>(), Mvx.Resolve<INotificationTestManager>(), Mvx.Resolve<ILogger>());
        }
    }
}
