// Stand-in for Mono.Android (Xamarin.Android): Android.Graphics, Android.Animation, Android.Util.Log, Android.Runtime,
// Android.Provider.Settings, Android.Net.ConnectivityManager and Android.Manifest. Written from this project's callers.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using PhoneStandIn;

namespace Android.Graphics
{
    /// <summary>A decoded image; it keeps the resource name it was decoded from.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        public override string ToString() => Name;
    }

    public class BitmapFactory : Java.Lang.Object
    {
        /// <summary>Decodes a PNG or JPEG stream; returns null for anything else, as Android does.</summary>
        public static Bitmap DecodeStream(Stream @is, Rect outPadding, Options opts)
        {
            var memory = new MemoryStream();
            @is.CopyTo(memory);
            var bytes = memory.ToArray();
            var name = @is is FileStream file ? System.IO.Path.GetFileNameWithoutExtension(file.Name) : "bitmap";
            var isPng = bytes.Length >= 24 && bytes[0] == 0x89 && bytes[1] == (byte)'P' && bytes[2] == (byte)'N' && bytes[3] == (byte)'G';
            var isJpeg = bytes.Length >= 4 && bytes[0] == 0xFF && bytes[1] == 0xD8;
            return isPng || isJpeg ? new Bitmap(name) : null;
        }

        public class Options : Java.Lang.Object
        {
            public bool InInputShareable { get; set; }

            public bool InPurgeable { get; set; }
        }
    }

    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static Color DarkGray => new Color(unchecked((int)0xFF444444));

        public override string ToString() => "#" + _argb.ToString("X8");
    }

    public class Typeface : Java.Lang.Object
    {
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
    }

    public class Rect : Java.Lang.Object
    {
    }
}

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        internal Java.Lang.Object Target { get; private set; }

        internal abstract string Name { get; }

        public void SetTarget(Java.Lang.Object target)
        {
            Target = target;
        }

        /// <summary>Starts the animation on its target view (on a looper thread, as Android requires).</summary>
        public void Start()
        {
            if (!Device.IsMainThread)
            {
                throw new Java.Lang.RuntimeException("Animators may only be run on Looper threads");
            }

            if (Target is View view)
            {
                view.RunningAnimator = Name;
                Device.RaiseChanged();
            }
        }
    }

    public class AnimatorInflater : Java.Lang.Object
    {
        /// <summary>Loads an animator resource (set / objectAnimator XML).</summary>
        public static Animator LoadAnimator(Context context, int id)
        {
            var root = XDocument.Load(ResourceTable.GetFile(id)).Root;
            var properties = root.DescendantsAndSelf()
                .Select(e => ResourceTable.Attribute(e, "propertyName"))
                .Where(p => p != null);
            return new ResourceAnimator(ResourceTable.NameOf(id) + " (" + string.Join(", ", properties) + ")");
        }

        private sealed class ResourceAnimator : Animator
        {
            internal ResourceAnimator(string name)
            {
                Name = name;
            }

            internal override string Name { get; }
        }
    }
}

namespace Android.Util
{
    /// <summary>Writes log lines to the phone's logcat file (DataFolder/logcat.txt).</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write('D', tag, msg);

        public static int Debug(string tag, string format, params object[] args) => Write('D', tag, string.Format(format, args));

        public static int Info(string tag, string msg) => Write('I', tag, msg);

        public static int Info(string tag, string format, params object[] args) => Write('I', tag, string.Format(format, args));

        public static int Warn(string tag, string msg) => Write('W', tag, msg);

        public static int Warn(string tag, string format, params object[] args) => Write('W', tag, string.Format(format, args));

        public static int Warn(string tag, Java.Lang.Throwable tr) => Write('W', tag, tr.ToString());

        public static int Error(string tag, string msg) => Write('E', tag, msg);

        public static int Error(string tag, string format, params object[] args) => Write('E', tag, string.Format(format, args));

        public static int Error(string tag, Java.Lang.Throwable tr, string msg) => Write('E', tag, msg + Environment.NewLine + tr);

        private static int Write(char level, string tag, string msg)
        {
            Device.WriteLogcat(level, tag, msg);
            return msg?.Length ?? 0;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
    }

    public static class ResourceIdManager
    {
        private static bool _updated;

        /// <summary>Calls the app's Resource.UpdateIdValues (which gives library ids the app's values) once.</summary>
        public static void UpdateIdValues()
        {
            var appResource = Device.Options?.ResourceClasses?.FirstOrDefault();
            if (_updated || appResource == null)
            {
                return;
            }

            _updated = true;
            appResource.GetMethod("UpdateIdValues", BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes)?.Invoke(null, null);
        }
    }
}

namespace Android.Provider
{
    public sealed class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

        private Settings()
        {
        }
    }
}

namespace Android.Net
{
    /// <summary>Network state of the machine the phone runs on.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        private ConnectivityManager()
        {
        }

        internal static ConnectivityManager Instance { get; } = new ConnectivityManager();

        /// <summary>The active network, or null when there is none.</summary>
        public NetworkInfo ActiveNetworkInfo => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? new NetworkInfo() : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo()
        {
        }

        public bool IsConnected => true;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
        }
    }
}
