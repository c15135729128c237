// Stand-in for MvvmCross 3.5 (Cirrious.MvvmCross.Droid): Cirrious.MvvmCross.Droid.Views.MvxActivity. Written from this project's callers.
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Droid.Views
{
    /// <summary>
    /// An activity with a view model: made sure setup ran, loaded from the "MvxLaunchData" extra
    /// or by name from the activity's type, and bound to the layouts given to SetContentView(int).
    /// </summary>
    public abstract class MvxActivity : Activity
    {
        internal const string LaunchDataExtra = "MvxLaunchData";

        private IDisposable _bindings;

        public IMvxViewModel ViewModel { get; set; }

        /// <summary>
        /// Inflates the layout and applies its MvxBind bindings to the view model.
        /// </summary>
        public override void SetContentView(int layoutResID)
        {
            var view = LayoutInflater.From(this).Inflate(layoutResID, null);
            SetContentView(view);
            _bindings?.Dispose();
            _bindings = MvxLayoutBinder.Bind(view, ViewModel);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            MvxAndroidLifetimeMonitor.Current.OnShown(this);
            if (ViewModel == null)
            {
                ViewModel = LoadViewModel();
            }

            base.OnCreate(savedInstanceState);
        }

        protected override void OnStart()
        {
            base.OnStart();
            MvxAndroidLifetimeMonitor.Current.OnShown(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            MvxAndroidLifetimeMonitor.Current.OnShown(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _bindings?.Dispose();
            _bindings = null;
            MvxAndroidLifetimeMonitor.Current.OnDestroy(this);
        }

        /// <summary>
        /// Builds the view model with the container (first public constructor), then starts it.
        /// </summary>
        private IMvxViewModel LoadViewModel()
        {
            Type viewModelType;
            var launchData = Intent?.GetStringExtra(LaunchDataExtra);
            if (launchData != null)
            {
                var serializer = Mvx.Resolve<IMvxNavigationSerializer>().Serializer;
                viewModelType = serializer.DeserializeObject<MvxViewModelRequest>(launchData).ViewModelType;
            }
            else
            {
                viewModelType = MvxViewsContainer.Current.GetViewModelType(GetType());
            }

            var viewModel = (IMvxViewModel)Mvx.IocConstruct(viewModelType);
            viewModel.Start();
            return viewModel;
        }
    }
}
