// Stand-in for Xamarin.AndroidX.Core: AndroidX.Core.Content (ContextCompat, FileProvider) and AndroidX.Core.App
// (ActivityCompat). Written from this project's callers.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using PhoneStandIn;

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public const int ReceiverNotExported = 4;

        public static Intent RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter, int flags)
        {
            return context.RegisterReceiver(receiver, filter);
        }

        /// <summary>Granted when the app declares the permission and, for a runtime permission, the user allowed it.</summary>
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            if (context == null)
            {
                throw new Java.Lang.NullPointerException("Attempt to invoke virtual method 'int android.content.Context.checkPermission' on a null object reference");
            }

            return Device.IsPermissionGranted(permission) ? Permission.Granted : Permission.Denied;
        }
    }

    /// <summary>Content URIs for files under the roots of the provider's paths XML (manifest meta-data).</summary>
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var provider = Device.Manifest.Components.FirstOrDefault(c => c.Kind == "provider" && c.Authorities == authority);
            if (provider?.PathsResource == null)
            {
                throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            }

            var path = file.AbsolutePath;
            var paths = XDocument.Load(ResourceTable.GetFile(ResourceTable.GetId("xml", provider.PathsResource))).Root;
            foreach (var root in paths.Elements())
            {
                // External storage is the data folder; the app's external files are its "files" folder.
                var baseDir = root.Name.LocalName == "external-files-path" ? context.GetExternalFilesDir(null).AbsolutePath
                    : root.Name.LocalName == "external-path" ? Device.Options.DataFolder
                    : Path.Combine(Device.Options.DataFolder, "data");
                var dir = Path.GetFullPath(Path.Combine(baseDir, ResourceTable.Attribute(root, "path") ?? string.Empty));
                if (path.StartsWith(dir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, System.StringComparison.Ordinal))
                {
                    var relative = Path.GetRelativePath(dir, path).Replace(Path.DirectorySeparatorChar, '/');
                    return Android.Net.Uri.Parse("content://" + authority + "/" + System.Uri.EscapeDataString(ResourceTable.Attribute(root, "name")) + "/" + relative);
                }
            }

            throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + path);
        }
    }
}

namespace AndroidX.Core.App
{
    public class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        /// <summary>Shows the system permission dialog; the answer comes back as Activity.OnRequestPermissionsResult.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Tasks.RequestPermissions(activity, permissions, requestCode);
        }
    }
}
