/*
 * Settings screen showing the plain app title, a back button and no settings button. It forwards
 * taps on the version label to SettingsViewModel.OnAppVersionClick and makes the links in the data
 * caption clickable.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Beam.Agent.Core.ViewModels;


namespace Beam.Agent.Droid.Views
{
    [Activity(Label = "Settings", Exported = true, Theme = "@style/Theme.StartupView", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SettingsView : AgentBaseActivity
    {
        public SettingsView()
        {
            ContentViewId = Resource.Layout.activity_settings;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // These lookups have no null check, unlike those in the base class. The settings
            // layout must contain AppVersion and DataCaption, and the view model must be a
            // SettingsViewModel, or the cast throws on tap.
            var appVersion = FindViewById<TextView>(Resource.Id.AppVersion);
            appVersion.Click +=
                (o, e)=>
                {
                    ((SettingsViewModel)ViewModel).OnAppVersionClick();
                };

            var dataCaption = FindViewById<TextView>(Resource.Id.DataCaption);
            dataCaption.MovementMethod = LinkMovementMethod.Instance;
        }

        protected override void OnResume()
        {
            base.OnResume();

            // false with the default resource shows the app_title text instead of the logo.
            SetTitleCaption(false);
            SetBackVisibility(ViewStates.Visible);
            SetSettingsButtonVisibility(ViewStates.Gone);
        }
    }
}
