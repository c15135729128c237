/*
 * Privacy policy screen with the app logo in the title bar and no back or settings button. After
 * the base OnCreate inflates the layout, it initializes Xamarin.Essentials for this activity and
 * makes the links in the explainer text clickable. Permission results are handed to
 * Xamarin.Essentials before the base handler runs.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;


namespace Beam.Agent.Droid.Views
{
    [Activity(Label = "Privacy Policy", Theme = "@style/Theme.StartupView", Exported = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait)]
    public class PrivacyPolicyView : AgentBaseActivity
    {
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Xamarin.Essentials permission requests made from this screen complete only once
            // their results are forwarded here.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public PrivacyPolicyView()
        {
            ContentViewId = Resource.Layout.activity_privacy_policy;
        }

        protected override void OnResume()
        {
            base.OnResume();

            SetTitleCaption(true);
            SetBackVisibility(ViewStates.Invisible);
            SetSettingsButtonVisibility(ViewStates.Gone);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Runs after the base OnCreate, so the layout set in the constructor is already
            // inflated when the explainer view is looked up.
            Xamarin.Essentials.Platform.Init(this, bundle);

            var contentTextView = FindViewById<TextView>(Resource.Id.ContentExplainer);
            if (contentTextView != null)
            {
                // LinkMovementMethod makes the link spans in the text respond to taps.
                contentTextView.MovementMethod = LinkMovementMethod.Instance;
            }
        }
    }
}
