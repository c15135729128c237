// Stand-in for Mono.Android (Xamarin.Android): Android.Content (Context, Intent, IntentFilter, BroadcastReceiver,
// ComponentName, flags, attributes). Written from this project's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using PhoneStandIn;

namespace Android.Content
{
    /// <summary>
    /// Every context of the app (application, activities, services) reaches the same stand-in phone.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";

        public Context ApplicationContext => Android.App.Application.Context;

        public ContentResolver ContentResolver => ContentResolver.Instance;

        public PackageManager PackageManager => Device.PackageManager;

        public Resources Resources => Device.Resources;

        public string PackageName => Device.Manifest.Package;

        /// <summary>The app's folder on external storage: DataFolder/files[/type], created on demand.</summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var path = System.IO.Path.Combine(Device.Options.DataFolder, "files");
            if (!string.IsNullOrEmpty(type))
            {
                path = System.IO.Path.Combine(path, type);
            }

            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case AlarmService:
                    return AlarmManager.Instance;
                case NotificationService:
                    return NotificationManager.Instance;
                case ConnectivityService:
                    return Android.Net.ConnectivityManager.Instance;
                default:
                    return null;
            }
        }

        /// <summary>Registers a receiver for broadcasts matching the filter; returns no sticky intent.</summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Broadcasts.Register(receiver, filter);
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Broadcasts.Unregister(receiver);
        }

        public void StartActivity(Intent intent)
        {
            Tasks.StartActivity(intent);
        }

        public ComponentName StartService(Intent service)
        {
            return Services.Start(service);
        }

        public ComponentName StartForegroundService(Intent service)
        {
            return Services.Start(service);
        }
    }

    /// <summary>A description of an operation: action, data, type, target component, flags and extras.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionMyPackageReplaced = "android.intent.action.MY_PACKAGE_REPLACED";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        internal const string ActionMain = "android.intent.action.MAIN";
        internal const string ActionChooser = "android.intent.action.CHOOSER";
        internal const string CategoryLauncher = "android.intent.category.LAUNCHER";
        internal const string ExtraIntent = "android.intent.extra.INTENT";
        internal const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext.PackageName, type);
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        internal Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Flags = other.Flags;
            Component = other.Component;
            Package = other.Package;
            Categories.AddRange(other.Categories);
            ReplaceExtras(other);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public ComponentName Component { get; private set; }

        public string Package { get; private set; }

        internal List<string> Categories { get; } = new List<string>();

        internal IReadOnlyDictionary<string, object> ExtrasMap => _extras;

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser._extras[ExtraIntent] = target;
            chooser._extras[ExtraTitle] = title;
            return chooser;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>Sets the data and clears the type, as Android does.</summary>
        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        /// <summary>Sets the MIME type and clears the data, as Android does.</summary>
        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, string[] value) => Put(name, value);

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) => Put(name, value?.ToList());

        public Intent PutExtras(Bundle extras)
        {
            foreach (var pair in extras.Values)
            {
                _extras[pair.Key] = pair.Value;
            }

            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return _extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
        }

        public string GetStringExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as string : null;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;
        }

        internal void ReplaceExtras(Intent from)
        {
            _extras.Clear();
            foreach (var pair in from._extras)
            {
                _extras[pair.Key] = pair.Value;
            }
        }

        private Intent Put(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null)
            {
                parts.Add("act=" + Action);
            }

            if (Categories.Count > 0)
            {
                parts.Add("cat=[" + string.Join(",", Categories) + "]");
            }

            if (Data != null)
            {
                parts.Add("dat=" + Data);
            }

            if (Type != null)
            {
                parts.Add("typ=" + Type);
            }

            if (Flags != 0)
            {
                parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            }

            if (Package != null)
            {
                parts.Add("pkg=" + Package);
            }

            if (Component != null)
            {
                parts.Add("cmp=" + Component);
            }

            if (_extras.Count > 0)
            {
                parts.Add("(has extras)");
            }

            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    /// <summary>An explicit target: the app's package and the component's .NET type.</summary>
    public sealed class ComponentName : Java.Lang.Object
    {
        internal ComponentName(string packageName, Type type)
        {
            PackageName = packageName;
            ComponentType = type;
        }

        public string PackageName { get; }

        public string ClassName => ComponentType.FullName;

        internal Type ComponentType { get; }

        public override string ToString() => PackageName + "/" + ClassName;
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Actions.Add(action);
        }

        internal List<string> Actions { get; } = new List<string>();
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public Result ResultCode { get; set; }

        public abstract void OnReceive(Context context, Intent intent);
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        ClearTask = 32768,
        NewTask = 268435456,
    }

    public class ActivityNotFoundException : Java.Lang.Throwable
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
        }

        public string[] Categories { get; set; }
    }
}
