namespace Beam.Agent.Core
{
    /// <summary>
    /// Clearing targets one notification type, so each type maps to a single notification slot.
    /// </summary>
    public enum NotificationType
    {
        ConnectionChanged,
        UpdateRequired,
        Investigation,
        NoPermissions,
        ServiceRunning,
        IoStatus,
        Announcement,
        ShowToast
    }

    public interface INotificationManager
    {
        void Notify(string title, string message, NotificationType notificationType, string extraInformation = null);

        void ClearNotification(NotificationType notificationType);

        void ClearNonPermanentNotifications();
    }
}
