// Stand-in for Xamarin.Essentials (Android): Platform.Init/OnRequestPermissionsResult, Permissions.RequestAsync, BasePlatformPermission, PermissionStatus. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Denied = 1,
        Granted = 3
    }

    /// <summary>
    /// Thrown when a required permission is not declared in the manifest.
    /// </summary>
    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message)
            : base(message)
        {
        }
    }

    public static class Platform
    {
        private static readonly object SyncRoot = new object();
        private static readonly Dictionary<int, TaskCompletionSource<PermissionStatus>> PendingRequests =
            new Dictionary<int, TaskCompletionSource<PermissionStatus>>();
        private static int _nextRequestCode = 1;

        internal static Activity Activity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
        }

        /// <summary>
        /// Completes the permission request with this code: granted only when every result is granted.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            TaskCompletionSource<PermissionStatus> request;
            lock (SyncRoot)
            {
                if (!PendingRequests.TryGetValue(requestCode, out request))
                {
                    return;
                }

                PendingRequests.Remove(requestCode);
            }

            var granted = grantResults != null && grantResults.Length > 0 && grantResults.All(result => result == Permission.Granted);
            request.TrySetResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        internal static Task<PermissionStatus> RequestPermissions(string[] permissions)
        {
            var activity = Activity ?? throw new InvalidOperationException("Platform.Init(activity, bundle) has not been called");
            var request = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
            int requestCode;
            lock (SyncRoot)
            {
                requestCode = _nextRequestCode++;
                PendingRequests[requestCode] = request;
            }

            ActivityCompat.RequestPermissions(activity, permissions, requestCode);
            return request.Task;
        }
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            return new TPermission().RequestAsync();
        }

        public abstract class BasePermission
        {
            internal abstract Task<PermissionStatus> RequestAsync();
        }

        /// <summary>
        /// Asks for the required runtime permissions that are not granted yet; each required
        /// permission must be declared in the manifest.
        /// </summary>
        public class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions
            {
                get { return new (string, bool)[0]; }
            }

            internal override Task<PermissionStatus> RequestAsync()
            {
                var context = Application.Context;
                var declared = context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.Permissions).RequestedPermissions
                    ?? new List<string>();
                var toRequest = new List<string>();
                foreach (var (androidPermission, isRuntime) in RequiredPermissions)
                {
                    if (!declared.Contains(androidPermission))
                    {
                        throw new PermissionException("You need to declare using the permission: `" + androidPermission
                            + "` in your AndroidManifest.xml");
                    }

                    if (isRuntime && ContextCompat.CheckSelfPermission(context, androidPermission) != Permission.Granted)
                    {
                        toRequest.Add(androidPermission);
                    }
                }

                return toRequest.Count == 0
                    ? Task.FromResult(PermissionStatus.Granted)
                    : Platform.RequestPermissions(toRequest.ToArray());
            }
        }
    }
}
