using Android.App;
using Android.Content;
using Android.OS;
using Beam.Agent.Droid.ConnectionService;

namespace Beam.Agent.Droid
{
    /// <summary>
    /// Broadcast receiver for when the application is updated
    /// </summary>
    [BroadcastReceiver(Exported = true)]
    [IntentFilter(new[] { Intent.ActionMyPackageReplaced }, Categories = new [] { Intent.ActionMyPackageReplaced })]
    public class ApplicationUpdatedBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Triggered when the broadcast is recieved
        /// </summary>
        /// <param name="context">Broadcast receiver context</param>
        /// <param name="intent">Broadcast intent data</param>
        public override void OnReceive(Context context, Intent intent)
        {
            // Restarts the service after an app update, because updating the package stops the
            // running process.
            BeamService.StartForegroundServiceCompat(context, BeamService.StartServiceCommand);
        }
    }
}
