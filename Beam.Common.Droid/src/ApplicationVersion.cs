/*
 * Reports the application's version from the package manager. Current stores the integer version
 * code in a Version, MinimumSupported is fixed at construction, and UserVersion builds a display
 * string.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Beam.Common.Core.Connection.Handshake;

namespace Beam.Common.Droid
{
    public class ApplicationVersion : IApplicationVersion
    {
        private readonly Version _minimumSupported;

        public ApplicationVersion(Version minimumSupported)
        {
            _minimumSupported = minimumSupported;
        }

        public Version Current
        {
            get
            {
                var context = Application.Context;
                PackageInfo packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                // The version code becomes the third component. For example, code 42 gives 0.0.42,
                // so MinimumSupported must use the same 0.0.code form for the two to compare
                // meaningfully.
                return new Version(0, 0, packageInfo.VersionCode);
            }
        }

        public Version MinimumSupported
        {
            get { return _minimumSupported; }
        }

        public string UserVersion
        {
            get
            {
                var version = 0;
                var versionName = string.Empty;
                // Any failure here is swallowed, and the text then falls back to an empty name and
                // 0, giving " (0)". In the normal case, name "2.1" with code 42 gives "2.1 (42)".
                try
                {
                    var context = Application.Context;
                    PackageInfo packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                    version = packageInfo.VersionCode;
                    versionName = packageInfo.VersionName; 

                }
                catch
                {   
                }
                return string.Format("{0} ({1})", versionName, version);
            }
        }
    }
}
