/*
 * Supplies app and device details. The constructor reads the package name, the version code and an
 * optional build number once and stores them. Each value stays empty if the context is null or the
 * reading throws. OS and device values are read from Build on every access and trimmed.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Beam.Agent.Core.Utils;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Droid.Utils
{
    public class SystemInfo : ISystemInfo
    {
        private readonly ILogger _logger;
        public string AppPackageName { get; } = string.Empty;
        public string AppVersionCode { get; } = string.Empty;
        public string AppBuildVersion { get; } = string.Empty;

        public SystemInfo(ILogger logger)
        {
            _logger = logger;

            var appContext = Android.App.Application.Context;
            _logger.Info("Reading device information");
            if (appContext != null)
            {
                try
                {
                    // If GetPackageInfo throws, all three values stay empty. If a later step
                    // throws, the package name and version code already set are kept.
                    var packageInfo = appContext.PackageManager.GetPackageInfo(appContext.PackageName, 0);
                    AppPackageName = packageInfo.PackageName;
                    AppVersionCode = packageInfo.VersionCode.ToString();

                    var buildNumber = GetBuildNumber(appContext, appContext.PackageManager);
                    // AppBuildVersion is set only when the buildNumber meta-data exceeds the
                    // version code. For example, version code 40 with buildNumber 1234 gives
                    // "1234", while buildNumber 30 or a missing key leaves it empty.
                    if (buildNumber != 0 && buildNumber > packageInfo.VersionCode)
                    {
                        AppBuildVersion = buildNumber.ToString();
                    }
                }
                catch (System.Exception exception)
                {
                    logger.Warning(exception, "Failed to read information about application");
                }
            }
            else
            {
                _logger.Warning("Not able to record device information. Context is null");
            }
        }

        public string OsBuildVersion => Build.Display.Trim();

        public string OsVersion => Build.VERSION.Release.Trim();

        public string DeviceManufacturer => Build.Manufacturer.Trim();

        public string DeviceModel => Build.Model.Trim();

        private int GetBuildNumber(Context context, PackageManager packageManager)
        {
            try
            {
                // Meta-data is loaded only when the MetaData flag is passed; without it
                // info.MetaData would be null and this would return 0.
                var info = packageManager.GetApplicationInfo(context.PackageName, PackageInfoFlags.MetaData);
                var bundle = info.MetaData;

                if (bundle != null)
                {
                    // 0 is both the fallback for a missing key and the value the constructor
                    // ignores.
                    return bundle.GetInt("buildNumber", 0);
                }
            }
            catch (PackageManager.NameNotFoundException ex)
            {
                _logger.Error(ex, $"Exception thrown when accessing" + $" the application info: '{ex}'");
            }

            return 0;
        }
    }
}
