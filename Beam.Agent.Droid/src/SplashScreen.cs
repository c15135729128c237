/*
 * Launcher activity that shows the splash layout, requests the Bluetooth permissions on Android 12
 * and later, and then starts MvvmCross initialization.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Cirrious.MvvmCross.Droid.Views;
using Xamarin.Essentials;
using Platform = Xamarin.Essentials.Platform;

namespace Beam.Agent.Droid
{
    /// <summary>
    /// NoHistory keeps the splash screen off the back stack once the user leaves it.
    /// </summary>
    [Activity(
        MainLauncher = true,
        Icon = "@mipmap/ic_launcher",
        RoundIcon = "@mipmap/ic_launcher_round",
        Theme = "@style/Theme.Splash",
        NoHistory = true,
        ScreenOrientation = ScreenOrientation.Portrait,
        Exported = true)]
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen()
            : base(Resource.Layout.SplashScreen)
        {
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding results to Xamarin.Essentials lets the awaited RequestAsync call in
            // OnCreate complete.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Xamarin.Essentials must be initialized with this activity before
            // Permissions.RequestAsync can show a request.
            Platform.Init(this, bundle);

            if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                // Initialization below goes ahead whatever status the request returns.
                await Permissions.RequestAsync<BlePermission>();
            }

            await SafeMvxInitializer.SafeEnsureInitialized(Application);
        }
    }
}
