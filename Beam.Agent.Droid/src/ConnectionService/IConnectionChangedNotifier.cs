/*
 * Contract for subscribing, unsubscribing and clearing the connected notification.
 */
namespace Beam.Agent.Droid.ConnectionService
{
    public interface IConnectionChangedNotifier
    {
        void Initialize();
        void UnInitialize();
        void ClearConnectedNotification();
    }
}
