// Stand-in for Mono.Android (Xamarin.Android): Android.Content.PM and Android.Content.Res (package manager and
// resources, both read from the app's manifest and Resources folders). Written from this project's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using PhoneStandIn;

namespace Android.Content.PM
{
    /// <summary>Answers for the one installed app, from its AndroidManifest.xml.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager()
        {
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = Find(packageName);
            return new PackageInfo
            {
                PackageName = manifest.Package,
                VersionCode = manifest.VersionCode,
                VersionName = manifest.VersionName,
                // Android fills the requested permissions only when GET_PERMISSIONS is asked for.
                RequestedPermissions = flags.HasFlag(PackageInfoFlags.Permissions) ? manifest.RequestedPermissions.ToList() : null,
            };
        }

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = Find(packageName);
            return new ApplicationInfo
            {
                PackageName = manifest.Package,
                // Android fills the meta-data only when GET_META_DATA is asked for, and leaves it null when there is none.
                MetaData = flags.HasFlag(PackageInfoFlags.MetaData) && manifest.MetaData.Count > 0 ? new Bundle(manifest.MetaData) : null,
            };
        }

        public IList<ApplicationInfo> GetInstalledApplications(PackageInfoFlags flags)
        {
            return new List<ApplicationInfo> { GetApplicationInfo(Device.Manifest.Package, flags) };
        }

        private static AppManifest Find(string packageName)
        {
            if (packageName != Device.Manifest.Package)
            {
                throw new NameNotFoundException(packageName);
            }

            return Device.Manifest;
        }

        public class NameNotFoundException : Java.Lang.Throwable
        {
            public NameNotFoundException(string message) : base(message)
            {
            }
        }
    }

    public class PackageItemInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public Bundle MetaData { get; set; }
    }

    public class ApplicationInfo : PackageItemInfo
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public int VersionCode { get; set; }

        public string VersionName { get; set; }

        public IList<string> RequestedPermissions { get; set; }
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 128,
        Permissions = 4096,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 16,
        KeyboardHidden = 32,
        Orientation = 128,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's resources: ids from the Resource classes, values and files from the Resources folders.</summary>
    public class Resources : Java.Lang.Object
    {
        internal Resources()
        {
        }

        /// <summary>The id of a resource by name, or 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            return ResourceTable.GetId(defType, name);
        }

        public string GetString(int id)
        {
            return ResourceTable.GetString(id);
        }

        public string GetText(int id)
        {
            return ResourceTable.GetString(id);
        }

        /// <summary>Opens a drawable, mipmap or raw resource file.</summary>
        public Stream OpenRawResource(int id)
        {
            return File.OpenRead(ResourceTable.GetFile(id));
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}
