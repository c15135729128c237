/*
 * Checks and requests the runtime permissions the app declares in its manifest, and notifies the
 * user when some are missing. The declared list is read once and cached. Each check collects the
 * ones not granted and then drops names the running Android version should not be asked for. A
 * request can be awaited: GetPermissions stores a TaskCompletionSource, and
 * TrySetRequestPermissionsResult completes it when the activity forwards the result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Beam.Common.Core.Logs;
using Beam.Agent.Core;
using Beam.Agent.Core.Services;
using Beam.Common.Droid.Model;
using Java.Lang.Ref;
using Xamarin.Essentials;

namespace Beam.Agent.Droid.Permissons
{

    public class PermissionManager :  IPermissionManager, IPermissionResultReciver
    {
        /// <summary>
        /// Request code that links results passed to TrySetRequestPermissionsResult back to
        /// requests made here.
        /// </summary>
        private const int MultiplePermissionsRequestId = 124;

        private readonly ILogger _logger;
        private readonly IActivityProvider _activityProvider;
        private readonly INotificationManager _notificationManager;
        private readonly IStringResourceProvider _stringResourceProvider;
        private readonly IMetrics _metrics;
        /// <summary>
        /// Replaced on each request, so only the latest pending request can be completed.
        /// </summary>
        private TaskCompletionSource<Tuple<string[], Permission[]>> _permissonRequestTask;
        /// <summary>
        /// Cached list of declared permissions.
        /// </summary>
        private string[] _permissions;

        public PermissionManager(
            ILogger logger,
            IActivityProvider activityProvider,
            INotificationManager notificationManager,
            IStringResourceProvider stringResourceProvider,
            IMetrics metrics
            )
        {
            _logger = logger;
            _activityProvider = activityProvider;
            _notificationManager = notificationManager;
            _stringResourceProvider = stringResourceProvider;
            _metrics = metrics;
        }

        public async Task<bool> EnsureAllPermissonsGranted()
        {
            // The current activity is the context for the permission check.
            var activity = _activityProvider.CurrentActivity;
            var hasAllPermissions = HasAllPermissions(activity, out var permissions);
            if (hasAllPermissions)
            {
                return true;
            }

            // Only the permissions found missing are requested; the result is true only when the
            // returned grant array is non-empty and every entry in it is Granted.
            var result = await GetPermissions(_activityProvider.CurrentActivity, permissions, MultiplePermissionsRequestId);
            return result.Item2.AllPermissionsGranted();
        }

        public bool HasAllPermissions()
        {
            return HasAllPermissions(_activityProvider.CurrentContext, out _);
        }

        public bool HasAllPermissions(Context context)
        {
            return HasAllPermissions(context, out _);
        }

        /// <summary>
        /// Opens this app's system details page, where the user can grant permissions by hand; a
        /// current activity is needed to start it.
        /// </summary>
        public void ShowAppSettings()
        {
            var intent = new Intent();
            intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
            var uri = Android.Net.Uri.FromParts("package", _activityProvider.CurrentActivity.PackageName, null);
            intent.SetData(uri);
            _activityProvider.CurrentActivity.StartActivity(intent);
        }

        public void NotifyAboutLackOfPermissions()
        {
            // Posted in the shared slot: the text replaces the foreground notification's text and
            // a tap opens the permissions view, but the title is not applied to the cached
            // builder.
            _metrics.Track("notify.user.lack.permissions");
            _notificationManager.Notify(
                _stringResourceProvider.GetStringResource(Resource.String.permission_notification_title),
                _stringResourceProvider.GetStringResource(Resource.String.permission_notification_text),
                NotificationType.NoPermissions,
                "from.service");
        }

        public void ClearNotification()
        {
            // NotificationManager restores the service-status text for NoPermissions instead of
            // cancelling, so the foreground notification stays.
            _notificationManager.ClearNotification(NotificationType.NoPermissions);
        }

        public bool TrySetRequestPermissionsResult(int code, string[] permissions, Permission[] grantResults)
        {
            _logger.Info($"{nameof(PermissionManager)} -> {nameof(TrySetRequestPermissionsResult)}");
            // Results with other codes are left alone; the return value tells the caller whether
            // this request consumed the result.
            if (code == MultiplePermissionsRequestId)
            {
                // Completes the awaited request.
                _permissonRequestTask.TrySetResult(new Tuple<string[], Permission[]>(permissions, grantResults));
                return true;
            }

            return false;
        }
        
        private bool HasAllPermissions(Context context, out string[] notGrantedPermissions)
        {
            notGrantedPermissions = null;
            _logger.Info($"{nameof(PermissionManager)} -> Check permissions...");

            // Before Android M, permissions are granted at install time, so there is no runtime
            // check and the out array stays null.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                _logger.Info($"{nameof(PermissionManager)} -> OS version is '{(int)Build.VERSION.SdkInt}', no need to request permissions");
                return true;
            }

            _logger.Info($"{nameof(PermissionManager)} -> OS version is '{(int)Build.VERSION.SdkInt}', check every permission ");

            notGrantedPermissions = GetNotGrantedPermissions(context).ToArray();
#region PermissonVersions
            // The filters match substrings of the permission names. Example: on API 30, the
            // storage permissions plus BLUETOOTH_SCAN, BLUETOOTH_CONNECT and SCHEDULE_EXACT_ALARM
            // are dropped; on API 31 to 33 only the storage ones; on API 34 and above, storage and
            // SCHEDULE_EXACT_ALARM.
            if ((int)Build.VERSION.SdkInt > 28)//some permissons are dangerous since Android 10, but since Android 11 throws exceptions 
            {
            notGrantedPermissions = notGrantedPermissions.Where(c => !c.Contains("WRITE_EXTERNAL_STORAGE")).ToArray();
            notGrantedPermissions = notGrantedPermissions.Where(c => !c.Contains("READ_EXTERNAL_STORAGE")).ToArray();
            }

            if (Build.VERSION.SdkInt < BuildVersionCodes.S)// some bluetooth permissions are new for Android 12 (31) but older Android does not know these permisson at all
            {
                notGrantedPermissions = notGrantedPermissions.Where(c => !c.Contains("BLUETOOTH_SCAN")).ToArray();
                notGrantedPermissions = notGrantedPermissions.Where(c => !c.Contains("BLUETOOTH_CONNECT")).ToArray();
                notGrantedPermissions = notGrantedPermissions.Where(c => !c.Contains("SCHEDULE_EXACT_ALARM")).ToArray();
            }

            if ((int)Build.VERSION.SdkInt >= 34)// upside down to the other bluetooth permissions, Android 14 does not like these permissions
            {
                notGrantedPermissions = notGrantedPermissions.Where(c => !c.Contains("SCHEDULE_EXACT_ALARM")).ToArray();
            }
#endregion
            _logger.Info($"{nameof(PermissionManager)} -> All permissions granted: '{notGrantedPermissions.Length == 0}'");

            return notGrantedPermissions.Length == 0;
        }

        private bool CheckIfPermissionGranted(Context context, string permission)
        {
            var result = ContextCompat.CheckSelfPermission(context, permission);
            if (result == Permission.Granted)
            {
                return true;
            }

            _logger.Debug($"{nameof(PermissionManager)} -> Permission: '{permission}', is not Granted and should be requested");
            return false;
        }

        private string[] GetDeclaredPermissions(Context context)
        {
            try
            {
                if (context.PackageManager != null && context.PackageName != null)
                {
                    var info = context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.Permissions);
                    if (info != null && info.RequestedPermissions != null)
                    {
                        // FOREGROUND_SERVICE is left out of the check. Null is returned when
                        // package info is unavailable or reading fails, and a failure is logged.
                        return info.RequestedPermissions
                            .Where(p => p != "android.permission.FOREGROUND_SERVICE")
                            .ToArray();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to read declared permissions");
            }

            return null;
        }

        private Task<Tuple<string[], Permission[]>> GetPermissions(Activity activity, string[] names, int code)
        {
            _permissonRequestTask = new TaskCompletionSource<Tuple<string[], Permission[]>>();
            // The outcome arrives later through TrySetRequestPermissionsResult, and the returned
            // task stays pending until then.
            ActivityCompat.RequestPermissions(activity, names, code);
            
            return _permissonRequestTask.Task;
        }

        private System.Collections.Generic.List<string> GetNotGrantedPermissions(Context context)
        {
            // Read once; a null result is not stored, so the next call reads the manifest again.
            _permissions ??= GetDeclaredPermissions(context);
            return _permissions.Where(permission => !CheckIfPermissionGranted(context, permission)).ToList();
        }
    }

    public static class PermissionUtil
    {
        public static bool AllPermissionsGranted(this Permission[] grantResults)
        {
            // An empty result array counts as not granted.
            if (grantResults.Length < 1)
            {
                return false;
            }

            foreach (var result in grantResults)
            {
                if (result != Permission.Granted)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
