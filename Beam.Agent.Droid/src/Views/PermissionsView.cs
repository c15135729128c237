/*
 * Permissions screen. It sets its layout before the base OnCreate inflates it. On each resume it
 * shows the permissions title instead of the logo, hides the back button while keeping its space,
 * and removes the settings button.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;


namespace Beam.Agent.Droid.Views
{
    [Activity(Label = "Permissions", Theme = "@style/Theme.StartupView", Exported = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait)]
    public class PermissionsView : AgentBaseActivity
    {
        public PermissionsView()
        {
            ContentViewId = Resource.Layout.activity_device_permissions;
        }

        protected override void OnResume()
        {
            base.OnResume();

            SetTitleCaption(false, Resource.String.permissions_title);
            SetBackVisibility(ViewStates.Invisible);
            SetSettingsButtonVisibility(ViewStates.Gone);
        }
    }
}
