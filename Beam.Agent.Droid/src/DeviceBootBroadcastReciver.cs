using Android.App;
using Android.Content;
using Beam.Agent.Droid.ConnectionService;
using Plugin.CurrentActivity;

namespace Beam.Agent.Droid
{
    /// <summary>
    /// Broadcast receiver for when a device boots.
    /// This starts the beam service
    /// </summary>
    [BroadcastReceiver(Exported = true)]
    [IntentFilter(new[] { Intent.ActionBootCompleted }, 
        Categories = new [] { Intent.CategoryHome })]
    public class DeviceBootBroadcastReciver : BroadcastReceiver
    {
        /// <summary>
        /// Triggered when the broadcast is recieved
        /// </summary>
        /// <param name="context">Broadcast receiver context</param>
        /// <param name="intent">Broadcast intent data</param>
        public override void OnReceive(Context context, Intent intent)
        {
            // Android does not restart services after a reboot, so the service is started again
            // here once boot completes.
            BeamService.StartForegroundServiceCompat(context, BeamService.StartServiceCommand);
        }
    }
}
