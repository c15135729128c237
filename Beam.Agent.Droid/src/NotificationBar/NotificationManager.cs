/*
 * Builds and posts the agent's Android notifications and keeps the foreground notification's
 * status text current. Notify and GetPersistentNotification both go through BuildNotification,
 * which chooses the builder, the channel and the id from the notification type. The shared-slot
 * kinds reuse the cached builder, so a later build inherits whatever the previous one set. The
 * other kinds use a fresh builder with their enum value as id, the same id ClearNotification
 * cancels by. From Android O on, channels are created the first time they are needed.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Beam.Agent.Core;
using Beam.Agent.Core.ViewModels;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Bluetooth;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.ViewModels;
using Xamarin.Essentials;
using Context = Android.App.Application;
using MvxViewModelRequest = Cirrious.MvvmCross.ViewModels.MvxViewModelRequest;
using Uri = Android.Net.Uri;

namespace Beam.Agent.Droid.NotificationBar
{
    /// <summary>
    /// Builds and posts the app's notifications; the ServiceRunning, IoStatus and NoPermissions
    /// types all share one notification slot and one cached builder.
    /// </summary>
    public class NotificationManager : INotificationManager
    {
        /// <summary>
        /// Foreground-service notification id; ServiceRunning, IoStatus and NoPermissions
        /// notifications are all posted under this id, so each replaces the last.
        /// </summary>
        public const int PersistenNotificationId = 11111;

        /// <summary>
        /// Shared-slot kinds are tagged with PersistentChannel and the other kinds with
        /// PermanentChannel, for channel creation in BuildNotification.
        /// </summary>
        private const string PersistentChannel = "beam_channel";
        private const string PermanentChannel = "beam_permanent_channel";

        private readonly IStringResourceProvider _stringResourceProvider;
        /// <summary>
        /// Invoked on each status message so the current connection manager is read; it may return
        /// null.
        /// </summary>
        private readonly Func<IConnectionManager> _connectionProvider;

        public NotificationManager(IStringResourceProvider stringResourceProvider, Func<IConnectionManager> connectionProvider)
        {
            _stringResourceProvider = stringResourceProvider;
            _connectionProvider = connectionProvider;
        }

        /// <summary>
        /// Created lazily and kept for this instance's lifetime, so the title and the ongoing flag
        /// set at creation carry over to every rebuild.
        /// </summary>
        private Notification.Builder _persistentNotificationBuilder;

        /// <summary>
        /// Feeds StartForeground. BuildNotification overwrites the id with the shared persistent
        /// id; if the system notification service can't be obtained, the id stays 1 and null is
        /// returned.
        /// </summary>
        public Notification GetPersistentNotification(out int notificationId)
        {
            notificationId = 1;
            var androidNotificationManager = Context.Context.GetSystemService(Context.NotificationService) as Android.App.NotificationManager;
            if (androidNotificationManager == null)
            {
                return null;
            }

            return BuildNotification(androidNotificationManager, string.Empty, string.Empty, NotificationType.ServiceRunning, null, out notificationId);
        }

        /// <summary>
        /// Builds and posts in one step; because the id comes from BuildNotification, shared-slot
        /// kinds update the foreground notification in place.
        /// </summary>
        public void Notify(string title, string message, NotificationType notificationType, string extraInformation = null)
        {
            var androidNotificationManager = Context.Context.GetSystemService(Context.NotificationService) as Android.App.NotificationManager;
            if (androidNotificationManager == null)
            {
                return;
            }

            var notification = BuildNotification(androidNotificationManager, title, message, notificationType, extraInformation, out var androidNotificationId);
            androidNotificationManager.Notify(androidNotificationId, notification);
        }

        public void ClearNotification(NotificationType notificationType)
        {
            var androidNotificationManager = Context.Context.GetSystemService(Context.NotificationService) as Android.App.NotificationManager;
            // IoStatus and NoPermissions share the persistent slot, so they are not cancelled;
            // cancelling would also remove the foreground-service notification.
            if (notificationType == NotificationType.IoStatus
                || notificationType == NotificationType.NoPermissions)
            {
                Notify(string.Empty, GetServiceStatusMessage(), NotificationType.ServiceRunning); //Use empty string to update persistent notification without resetting all fields
            }
            else
            {
                // Other kinds were posted under their enum value, so cancelling that value removes
                // them; with no system manager, nothing happens.
                androidNotificationManager?.Cancel((int)notificationType);
            }
        }

        /// <summary>
        /// Clears only the announcement and toast kinds; the other independent kinds stay posted.
        /// </summary>
        public void ClearNonPermanentNotifications()
        {
            ClearNotification(NotificationType.Announcement);
            ClearNotification(NotificationType.ShowToast);
        }

        /// <summary>
        /// Example: when connected to a device named "x", the connected resource is formatted with
        /// "x" as {0}. A null provider, a null manager or any other state gives the starting
        /// message.
        /// </summary>
        public string GetServiceStatusMessage()
        {
            if(_connectionProvider == null)
            {
                return _stringResourceProvider.GetStringResource(Resource.String.notification_message_starting);
            }

            var connectionManager = _connectionProvider();
            return connectionManager?.ConnectionState == DeviceConnectionState.Connected
                ? string.Format(_stringResourceProvider.GetStringResource(Resource.String.notification_message_connected), connectionManager.ConnectedDeviceName)
                : _stringResourceProvider.GetStringResource(Resource.String.notification_message_starting);
        }

        private Notification BuildNotification(Android.App.NotificationManager androidNotificationManager, string title, string message, NotificationType notificationType, string extraInformation, out int notificationId)
        {
            string channelId = null;
            Notification notification = null;

            // The enum value is the default id; the shared-slot cases override it.
            notificationId = (int)notificationType;

            switch (notificationType)
            {
                case NotificationType.ServiceRunning:
                case NotificationType.IoStatus:
                    // The cached builder keeps its title; the tap intent is set back to the app, in
                    // case a permission notice replaced it.
                    notification = GetOrCreatePersistentBuilder().SetContentText(GetServiceStatusMessage()).SetContentIntent(CreateOpenAgentPendingIntent()).Build();
                    channelId = Build.VERSION.SdkInt >= BuildVersionCodes.O ? PersistentChannel : null;
                    notificationId = PersistenNotificationId;
                    break;
                case NotificationType.NoPermissions:
                    // This mutates the shared builder; the next ServiceRunning or IoStatus build
                    // sets the app's intent again.
                    notification = GetOrCreatePersistentBuilder()
                        .SetContentText(message)
                        .SetContentIntent(CreatePermissionIntent())
                        .Build();
                    channelId = Build.VERSION.SdkInt >= BuildVersionCodes.O ? PersistentChannel : null;
                    notificationId = PersistenNotificationId;
                    break;
                case NotificationType.ConnectionChanged:
                case NotificationType.UpdateRequired:
                case NotificationType.Investigation:
                case NotificationType.Announcement:
                case NotificationType.ShowToast:
                    // Gets a fresh builder every time, not ongoing and with no tap intent, so
                    // these notifications can be swiped away and do not disturb the cached
                    // builder.
                    notification = CreateNotificationBuilder(title, message, false, null).Build();
                    channelId = Build.VERSION.SdkInt >= BuildVersionCodes.O ? PermanentChannel : null;
                    break;
            }

            // channelId is set only from Android O on. The channel is created only when none with
            // that id exists yet, and this happens before the caller posts the notification.
            if (!string.IsNullOrEmpty(channelId) && androidNotificationManager.NotificationChannels.All(c => c.Id != channelId))
            {
                var channel = new NotificationChannel(channelId, "Beam notification", NotificationImportance.Low);
                androidNotificationManager.CreateNotificationChannel(channel);
            }

            return notification;
        }

        private Notification.Builder GetOrCreatePersistentBuilder()
        {
            if (_persistentNotificationBuilder != null)
                return _persistentNotificationBuilder;

            // Ongoing, so the user cannot swipe the foreground notification away; a tap opens the
            // app.
            _persistentNotificationBuilder = CreateNotificationBuilder("Tobii Peltemex Beam",
                string.Empty,
                true,
                CreateOpenAgentPendingIntent());

            return _persistentNotificationBuilder;
        }

        /// <summary>
        /// On Android O and later the builder takes PersistentChannel as its channel and attaches
        /// the optional action; older versions get no channel and no action.
        /// </summary>
        private Notification.Builder CreateNotificationBuilder(string title, string message, bool isOngoing, PendingIntent intent, Notification.Action action = null)
        {
            Notification.Builder builder;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                builder = new Notification.Builder(Context.Context, PersistentChannel)
                    .SetContentTitle(title)
                    .SetContentText(message)
                    .SetLargeIcon(GetLargeIcon())
                    .SetSmallIcon(Resource.Drawable.Notification_icon)
                    .SetContentIntent(intent)
                    .SetOngoing(isOngoing);
                if (action != null)
                {
                    builder.AddAction(action);
                }
            }
            else
            {
                builder = new Notification.Builder(Context.Context)
                    .SetContentTitle(title)
                    .SetContentText(message)
                    .SetLargeIcon(GetLargeIcon())
                    .SetSmallIcon(Resource.Drawable.Notification_icon)
                    .SetContentIntent(intent)
                    .SetOngoing(isOngoing);
            }

            return builder;
        }

        /// <summary>
        /// The logo is decoded from its raw resource each time a builder is made; null comes back
        /// if the stream can't be opened.
        /// </summary>
        private Bitmap GetLargeIcon()
        {
            var options = new BitmapFactory.Options
            {
                InPurgeable = true,
                InInputShareable = true
            };

            Bitmap opimizedIcon;

            var resources = Context.Context.Resources;
            using (var iconStream = resources.OpenRawResource(Resource.Drawable.logo))
            {
                if (iconStream == null)
                {
                    return null;
                }

                opimizedIcon = BitmapFactory.DecodeStream(iconStream, null, options);
            }

            return opimizedIcon;
        }

        private PendingIntent CreatePermissionIntent()
        {
            var context = Context.Context;

            // The serialized request, stored under MvxLaunchData, tells MvvmCross which view model
            // the launched activity should show.
            var request = MvxViewModelRequest<PermissionsViewModel>.GetDefaultRequest();
            var serializer = Mvx.Resolve<IMvxNavigationSerializer>();
            var requestSerialized = serializer.Serializer.SerializeObject(request);
            
            var resultIntent = new Intent(context, typeof(Views.PermissionsView));
            resultIntent.PutExtra("MvxLaunchData", requestSerialized);

            resultIntent.AddFlags(ActivityFlags.NewTask);//required to show Activity as front

            // The parent stack makes Back from the permissions view go to its declared parent
            // activities instead of leaving the app.
            var builder = TaskStackBuilder.Create(context);
            builder.AddParentStack(Java.Lang.Class.FromType(typeof(Views.PermissionsView)));
            builder.AddNextIntent(resultIntent);
            return builder.GetPendingIntent(0, PendingIntentFlags.Immutable);
        }

        /// <summary>
        /// The tap target opens the startup view, with a back stack built from that view's declared
        /// parents.
        /// </summary>
        private PendingIntent CreateOpenAgentPendingIntent() 
        {
            var context = Context.Context;

            var resultIntent = new Intent(context, typeof(Views.StartupView));

            var builder = TaskStackBuilder.Create(context);
            builder.AddParentStack(Java.Lang.Class.FromType(typeof(Views.StartupView)));
            builder.AddNextIntent(resultIntent);
            return builder.GetPendingIntent(0, PendingIntentFlags.Immutable);
        }
    }
}
