/*
 * Reports whether the device has an active network that is connected, by asking the
 * ConnectivityManager system service; no active network counts as not connected.
 */
using Android.Content;
using Android.Net;

namespace Beam.Agent.Droid.Utils
{
    public static class Connectivity
    {
        public static bool IsConnected(Context context)
        {
            var cm = GetConnectivityManager(context);
            return cm.ActiveNetworkInfo != null && cm.ActiveNetworkInfo.IsConnected;
        }

        private static ConnectivityManager GetConnectivityManager(Context context)
        {
            return (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
        }
    }
}
