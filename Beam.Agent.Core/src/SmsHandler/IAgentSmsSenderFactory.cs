namespace Beam.Agent.Core.SmsHandler
{
    /// <summary>
    /// Picks the sender implementation suited to the running platform version.
    /// </summary>
    public interface IAgentSmsSenderFactory
    {
        IAgentSmsSender CreateAgentSmsSender();
    }
}
