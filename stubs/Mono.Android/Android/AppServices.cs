// Stand-in for Mono.Android (Xamarin.Android): Android.App notifications, PendingIntent, TaskStackBuilder,
// AlarmManager and AlertDialog. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using PhoneStandIn;

namespace Android.App
{
    /// <summary>A built notification: a snapshot of its builder's fields.</summary>
    public class Notification : Java.Lang.Object
    {
        internal string ChannelId { get; private set; }

        internal string Title { get; private set; }

        internal string Text { get; private set; }

        internal PendingIntent ContentIntent { get; private set; }

        internal bool Ongoing { get; private set; }

        public class Action : Java.Lang.Object
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _fields = new Notification();

            public Builder(Context context, string channelId)
            {
                _fields.ChannelId = channelId;
            }

            public Builder(Context context)
            {
            }

            public Notification Build()
            {
                return (Notification)_fields.MemberwiseClone();
            }

            public Builder AddAction(Action action)
            {
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _fields.ContentIntent = intent;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _fields.Text = text;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _fields.Title = title;
                return this;
            }

            /// <summary>Icons are not shown by the phone's text screen.</summary>
            public Builder SetLargeIcon(Bitmap b)
            {
                return this;
            }

            public Builder SetOngoing(bool ongoing)
            {
                _fields.Ongoing = ongoing;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                return this;
            }
        }
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }
    }

    /// <summary>The notification shade: channels and the posted notifications by id.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        private readonly object _lock = new object();
        private readonly List<NotificationChannel> _channels = new List<NotificationChannel>();
        private readonly List<KeyValuePair<int, Notification>> _posted = new List<KeyValuePair<int, Notification>>();

        private NotificationManager()
        {
        }

        internal static NotificationManager Instance { get; } = new NotificationManager();

        public IList<NotificationChannel> NotificationChannels
        {
            get
            {
                lock (_lock)
                {
                    return _channels.ToList();
                }
            }
        }

        internal IReadOnlyList<KeyValuePair<int, Notification>> Posted
        {
            get
            {
                lock (_lock)
                {
                    return _posted.ToList();
                }
            }
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_lock)
            {
                if (_channels.All(c => c.Id != channel.Id))
                {
                    _channels.Add(channel);
                }
            }
        }

        /// <summary>Posts or replaces a notification. Android drops one whose channel does not exist.</summary>
        public void Notify(int id, Notification notification)
        {
            if (notification == null)
            {
                throw new Java.Lang.NullPointerException("Attempt to read from field 'android.app.Notification' on a null object reference");
            }

            lock (_lock)
            {
                if (_channels.All(c => c.Id != notification.ChannelId))
                {
                    Android.Util.Log.Error("NotificationService", "No Channel found for pkg=" + Device.Manifest.Package + ", channelId=" + notification.ChannelId + ", id=" + id);
                    return;
                }

                var index = _posted.FindIndex(p => p.Key == id);
                var entry = new KeyValuePair<int, Notification>(id, notification);
                if (index >= 0)
                {
                    _posted[index] = entry;
                }
                else
                {
                    _posted.Add(entry);
                }
            }

            Device.RaiseChanged();
        }

        public void Cancel(int id)
        {
            lock (_lock)
            {
                _posted.RemoveAll(p => p.Key == id);
            }

            Device.RaiseChanged();
        }
    }

    /// <summary>
    /// A token for sending an intent later. Tokens with the same kind, request code, action and component are the
    /// same token (extras do not count); UpdateCurrent replaces the extras of the existing token.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private static readonly Dictionary<string, PendingIntent> Tokens = new Dictionary<string, PendingIntent>();
        private readonly string _kind;
        private readonly Intent[] _intents;

        private PendingIntent(string kind, Intent[] intents)
        {
            _kind = kind;
            _intents = intents;
        }

        internal Intent Intent => _intents[_intents.Length - 1];

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get("broadcast", requestCode, new[] { intent }, flags);
        }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get("service", requestCode, new[] { intent }, flags);
        }

        internal static PendingIntent GetActivities(int requestCode, Intent[] intents, PendingIntentFlags flags)
        {
            return Get("activity", requestCode, intents, flags);
        }

        private static PendingIntent Get(string kind, int requestCode, Intent[] intents, PendingIntentFlags flags)
        {
            var last = intents[intents.Length - 1];
            var key = kind + "|" + requestCode + "|" + last.Action + "|" + last.Component?.ClassName;
            lock (Tokens)
            {
                if (Tokens.TryGetValue(key, out var existing))
                {
                    if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                    {
                        existing.Intent.ReplaceExtras(last);
                    }

                    return existing;
                }

                var created = new PendingIntent(kind, intents.Select(i => new Intent(i)).ToArray());
                Tokens[key] = created;
                return created;
            }
        }

        /// <summary>Performs the operation: a broadcast with the result code, a service start or activity starts.</summary>
        internal void Send(int resultCode)
        {
            Intent[] intents;
            lock (Tokens)
            {
                intents = _intents.Select(i => new Intent(i)).ToArray();
            }

            switch (_kind)
            {
                case "broadcast":
                    Broadcasts.Send(intents[0], resultCode);
                    break;
                case "service":
                    Services.Start(intents[0]);
                    break;
                default:
                    foreach (var intent in intents)
                    {
                        Tasks.StartActivity(intent);
                    }

                    break;
            }
        }
    }

    /// <summary>Builds the back stack for an activity started from outside the app (a notification).</summary>
    public sealed class TaskStackBuilder : Java.Lang.Object
    {
        private readonly List<Intent> _intents = new List<Intent>();
        private readonly Context _context;

        private TaskStackBuilder(Context context)
        {
            _context = context;
        }

        public static TaskStackBuilder Create(Context context)
        {
            return new TaskStackBuilder(context);
        }

        /// <summary>Adds the intents of the manifest's parentActivityName chain of the activity.</summary>
        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass)
        {
            var position = _intents.Count;
            var parent = Device.Manifest.FindComponent(sourceActivityClass.Type)?.ParentActivity;
            while (parent != null)
            {
                _intents.Insert(position, new Intent(_context, parent));
                parent = Device.Manifest.FindComponent(parent)?.ParentActivity;
            }

            return this;
        }

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            _intents.Add(nextIntent);
            return this;
        }

        /// <summary>The first intent starts a new, cleared task, as Android's TaskStackBuilder does.</summary>
        public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags)
        {
            var intents = _intents.Select(i => new Intent(i)).ToArray();
            intents[0].AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            return PendingIntent.GetActivities(requestCode, intents, flags);
        }
    }

    /// <summary>Fires pending intents when the phone's elapsed-realtime clock passes their time.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        private readonly List<KeyValuePair<long, PendingIntent>> _alarms = new List<KeyValuePair<long, PendingIntent>>();

        private AlarmManager()
        {
        }

        internal static AlarmManager Instance { get; } = new AlarmManager();

        public bool CanScheduleExactAlarms() => true;

        /// <summary>Schedules the operation; an alarm for the same pending intent replaces the earlier one.</summary>
        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (_alarms)
            {
                _alarms.RemoveAll(a => a.Value == operation);
                _alarms.Add(new KeyValuePair<long, PendingIntent>(triggerAtMillis, operation));
            }
        }

        internal void FireDue(long now)
        {
            List<PendingIntent> due;
            lock (_alarms)
            {
                due = _alarms.Where(a => a.Key <= now).Select(a => a.Value).ToList();
                _alarms.RemoveAll(a => a.Key <= now);
            }

            foreach (var operation in due)
            {
                operation.Send(0);
            }
        }
    }

    /// <summary>A dialog with a title, a message and up to two buttons, answered by the phone's user.</summary>
    public class AlertDialog : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private string _title;
            private string _message;
            private string _positive;
            private string _negative;
            private EventHandler<DialogClickEventArgs> _onPositive;
            private EventHandler<DialogClickEventArgs> _onNegative;

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _positive = text;
                _onPositive = handler;
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _negative = text;
                _onNegative = handler;
                return this;
            }

            /// <summary>Shows the dialog over its activity; a button press dismisses it and calls the handler.</summary>
            public AlertDialog Show()
            {
                var dialog = new AlertDialog();
                var buttons = new List<string>();
                var handlers = new List<EventHandler<DialogClickEventArgs>>();
                if (_positive != null)
                {
                    buttons.Add(_positive);
                    handlers.Add(_onPositive);
                }

                if (_negative != null)
                {
                    buttons.Add(_negative);
                    handlers.Add(_onNegative);
                }

                var shown = new PhoneDialog("alert", _title, _message, buttons.ToArray(), _context as Activity, false, index =>
                {
                    if (index >= 0)
                    {
                        handlers[index]?.Invoke(dialog, new DialogClickEventArgs());
                    }
                });
                Device.RunOnMain(() => Tasks.AddDialog(shown));
                return dialog;
            }
        }
    }
}

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs()
        {
        }
    }
}
