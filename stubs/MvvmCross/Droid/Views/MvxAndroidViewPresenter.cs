// Stand-in for MvvmCross 3.5 (Cirrious.MvvmCross.Droid): IMvxAndroidViewPresenter and MvxAndroidViewPresenter. Written from this project's callers.
using Android.App;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Droid.Views
{
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }

    /// <summary>
    /// Shows a view model by starting its view's activity from the current top activity; closes
    /// one by finishing the top activity when that activity shows it.
    /// </summary>
    public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
    {
        public virtual void Show(MvxViewModelRequest request)
        {
            Show(CreateIntentForRequest(request));
        }

        public void ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is MvxClosePresentationHint closeHint)
            {
                Close(closeHint.ViewModelToClose);
                return;
            }

            MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Hint ignored {0}", hint?.GetType().Name);
        }

        private static void Close(IMvxViewModel viewModel)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity is MvxActivity mvxActivity && mvxActivity.ViewModel == viewModel)
            {
                activity.Finish();
                return;
            }

            MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Ignoring close for viewmodel - top activity is not its view");
        }

        protected void Show(Intent intent)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity == null)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Cannot resolve the current top activity to show {0}", intent);
                return;
            }

            activity.StartActivity(intent);
        }

        /// <summary>
        /// An intent for the request's view with the serialized request in the "MvxLaunchData" extra.
        /// </summary>
        protected Intent CreateIntentForRequest(MvxViewModelRequest request)
        {
            var viewType = MvxViewsContainer.Current.GetViewType(request.ViewModelType);
            var intent = new Intent(Application.Context, viewType);
            intent.PutExtra(MvxActivity.LaunchDataExtra, Mvx.Resolve<IMvxNavigationSerializer>().Serializer.SerializeObject(request));
            intent.AddFlags(ActivityFlags.NewTask);
            return intent;
        }
    }
}
