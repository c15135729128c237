/*
 * Phone test screen. It inflates the self-test layout through the base OnCreate. On each resume it
 * shows the self-test title in place of the logo, shows the back button and removes the settings
 * button.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;


namespace Beam.Agent.Droid.Views
{
    [Activity(Exported = true, Label = "Test phone", Theme = "@style/Theme.StartupView", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SelfTestView : AgentBaseActivity
    {
        public SelfTestView()
        {
            ContentViewId = Resource.Layout.activity_self_test;
        }

        protected override void OnResume()
        {
            base.OnResume();

            SetTitleCaption(false, Resource.String.self_test_title);
            SetBackVisibility(ViewStates.Visible);
            SetSettingsButtonVisibility(ViewStates.Gone);
        }
    }
}
