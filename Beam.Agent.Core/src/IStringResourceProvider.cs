namespace Beam.Agent.Core
{
    public interface IStringResourceProvider
    {
        string Unknown { get; }

        string SupportEmailAddress { get; }

        string SendLogsEmailBody { get; }

        string SendLogsEmailSubject { get; }

        string GetStringResource(int resourceId);
    }
}
