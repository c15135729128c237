namespace Beam.Agent.Core.Services
{
    public interface IConnectionListener
    {
        void Initialize();

        void OnStartCommand();

        void OnDestroy();

        void ClearNotification();
    }
}
