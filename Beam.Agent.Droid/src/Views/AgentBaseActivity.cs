/*
 * Base class for the agent's screens. On create it records itself as the current activity,
 * requests a custom title bar, inflates the layout in ContentViewId and wires the back and
 * settings buttons to view model commands. Subclasses set ContentViewId in their constructors,
 * before OnCreate reads it. They call the title helpers from OnResume to show or hide the caption,
 * logo, back button and settings button. OnResume also resolves the permission result receiver the
 * first time it runs.
 */
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Beam.Agent.Core.ViewModels;
using Beam.Agent.Droid.Permissons;
using Beam.Common.Core.Logs;
using Beam.Common.Droid.Views;


namespace Beam.Agent.Droid.Views
{
    public class AgentBaseActivity : BaseActivity
    {
        /// <summary>
        /// Defaults to the startup layout; a subclass that never sets it shows that layout.
        /// </summary>
        protected int ContentViewId { get; set; } = Resource.Layout.activity_startup;

        protected IPermissionResultReciver PermissionResultReceiver { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The current activity is recorded on create, start and resume, so the screen in front
            // is the one reported, also after returning from another activity.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;

            // RequestWindowFeature has to come before SetContentView or Android throws. The custom
            // title layout is set once the content is in place.
            RequestWindowFeature(WindowFeatures.CustomTitle);
            SetContentView(ContentViewId);

            Window?.SetFeatureInt(WindowFeatures.CustomTitle, Resource.Layout.activity_title);

            // Layouts without a back or settings button skip the wiring. Because of the as-cast, a
            // view model that is not an AgentBaseViewModel makes the click do nothing.
            var backButton = FindViewById<ImageButton>(Resource.Id.backImage);
            if (backButton != null)
            {
                backButton.Click +=
                    (sender, e) =>
                    {
                        (ViewModel as AgentBaseViewModel)?.BackCommand.Execute();
                    };
            }

            var settingsImage = FindViewById<ImageButton>(Resource.Id.settingsImage);
            if (settingsImage != null)
            {
                settingsImage.Click +=
                    (sender, e) =>
                    {
                        // The open.settings metric is tracked before the settings command runs.
                        Cirrious.CrossCore.Mvx.Resolve<IMetrics>()?.Track("open.settings");
                        (ViewModel as AgentBaseViewModel)?.ShowSettingsCommand.Execute();
                    };
            }
        }

        protected override void OnResume()
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;
            base.OnResume();

            // Resolved on the first resume and kept afterwards; StartupView passes permission
            // results to this receiver.
            if (PermissionResultReceiver == null)
            {
                PermissionResultReceiver = Cirrious.CrossCore.Mvx.Resolve<IPermissionResultReciver>();
            }
        }

        protected override void OnStart()
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;
            base.OnStart();
        }

        #region Title & Navigation
        /// <summary>
        /// showAppName true hides the caption text and leaves the logo visible. false shows the
        /// caption with resourceId's text and hides the logo; for example, (false,
        /// permissions_title) shows that title without the logo. If the layout has no caption view,
        /// the logo stays visible either way.
        /// </summary>
        protected void SetTitleCaption(bool showAppName, int resourceId = Resource.String.app_title)
        {
            var visibility = ViewStates.Visible;
            var textView = FindViewById<TextView>(Resource.Id.titleCaption);
            if (textView != null)
            {
                textView.Visibility = showAppName ? ViewStates.Gone : ViewStates.Visible;
                if (!showAppName)
                {
                    if (Resources != null)
                    {
                        textView.Text = Resources.GetText(resourceId);
                    }
                    visibility = ViewStates.Gone;
                }
            }

            var logoImage = FindViewById<ImageView>(Resource.Id.logoImage);
            if (logoImage != null)
            {
                logoImage.Visibility = visibility;
            }
        }

        /// <summary>
        /// Besides setting the back button's visibility, this aligns the backCaption image to the
        /// start when back is visible and centres it otherwise.
        /// </summary>
        protected void SetBackVisibility(ViewStates visibile)
        {
            var backImage = FindViewById<ImageButton>(Resource.Id.backImage);
            if (backImage != null)
            {
                backImage.Visibility = visibile;
            }

            var backCaption = FindViewById<ImageView>(Resource.Id.backCaption);
            if (backCaption != null)
            {
                backCaption.SetScaleType(visibile == ViewStates.Visible ? ImageView.ScaleType.FitStart : ImageView.ScaleType.FitCenter);
            }
        }

        protected void SetSettingsButtonVisibility(ViewStates visibile)
        {
            var settingsImage = FindViewById<ImageButton>(Resource.Id.settingsImage);
            if (settingsImage != null)
            {
                settingsImage.Visibility = visibile;
            }
        }
        #endregion Title & Navigation
    }
}
