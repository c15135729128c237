/*
 * Startup screen. On create it starts BeamService as a foreground service and subscribes to the
 * view model's AnimationShown event, then unsubscribes on destroy. A ripple animation starts the
 * first time either that event fires or a resume finds the Bluetooth state connectable and
 * discoverable. The _animatorLoaded flag keeps the animation from being started twice on one
 * activity instance. Permission results go to the receiver resolved in the base OnResume.
 */
using Android.Animation;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Beam.Agent.Core.Services;
using Beam.Agent.Core.ViewModels;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Logs;
using Cirrious.CrossCore;
using System;


namespace Beam.Agent.Droid.Views
{
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden, Theme = "@style/Theme.StartupView", Exported = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class StartupView : AgentBaseActivity
    {
        private bool _animatorLoaded;

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Passes the request code, permissions and results unchanged to the receiver that the
            // base OnResume resolved.
            PermissionResultReceiver.TrySetRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_startup);

            // Started on each OnCreate of this activity, so a recreated activity issues the start
            // command again.
            ConnectionService.BeamService.StartForegroundServiceCompat(this, ConnectionService.BeamService.StartServiceCommand, null);

            var viewModel = (StartupViewModel)ViewModel;
            viewModel.AnimationShown += OnAnimationShown;
        }

        protected override void OnDestroy()
        {
            var viewModel = (StartupViewModel)ViewModel;
            // Unsubscribing means a destroyed activity no longer receives the event and is no
            // longer reachable through the view model's handler list.
            viewModel.AnimationShown -= OnAnimationShown;

            base.OnDestroy();
        }

        protected override void OnResume()
        {
            base.OnResume();

            SetTitleCaption(true);
            SetBackVisibility(ViewStates.Gone);
            SetSettingsButtonVisibility(ViewStates.Visible);

            var viewModel = (StartupViewModel)ViewModel;

            // On resume the animation starts without waiting for the event when the view model is
            // already in the connectable-discoverable state.
            if (viewModel.VisibilityState == BluetoothVisibilityState.ConnectableDiscoverable)
            {
                EnsureAnimationIsLoaded();
            }
        }

        private void OnAnimationShown(object sender, EventArgs e)
        {
            EnsureAnimationIsLoaded();
        }

        private void EnsureAnimationIsLoaded()
        {
            // The flag lives on the activity instance, so a recreated activity starts the
            // animation again.
            if (_animatorLoaded)
            {
                return;
            }

            _animatorLoaded = true;

            var rippleImageView = FindViewById<ImageView>(Resource.Id.RippleImageView);
            var animator = AnimatorInflater.LoadAnimator(this, Resource.Animator.startup_wave_animation);
            animator.SetTarget(rippleImageView);
            animator.Start();
        }
    }
}
