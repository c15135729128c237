namespace Beam.Agent.Core.SmsHandler
{
    public interface IContentUris
    {
        string WithAppendedId(string contentUri, long id);
    }
}
