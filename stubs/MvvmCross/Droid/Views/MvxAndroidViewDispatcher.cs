// Stand-in for MvvmCross 3.5 (Cirrious.MvvmCross.Droid): Cirrious.MvvmCross.Droid.Views.MvxAndroidViewDispatcher. Written from this project's callers.
using System;
using System.Threading;
using Android.App;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Droid.Views
{
    /// <summary>
    /// The main thread dispatcher (and MvxSingleton&lt;IMvxMainThreadDispatcher&gt;.Instance) that
    /// also hands navigation to the presenter on the main thread.
    /// </summary>
    public class MvxAndroidViewDispatcher : MvxMainThreadDispatcher, IMvxViewDispatcher
    {
        private readonly IMvxAndroidViewPresenter _presenter;

        public MvxAndroidViewDispatcher(IMvxAndroidViewPresenter presenter)
        {
            _presenter = presenter;
        }

        /// <summary>
        /// Runs the action inline on the main thread; from any other thread it is posted there and
        /// its exceptions are masked.
        /// </summary>
        public override bool RequestMainThreadAction(Action action)
        {
            if (SynchronizationContext.Current == Application.SynchronizationContext)
            {
                action();
            }
            else
            {
                Application.SynchronizationContext.Post(ignored => ExceptionMaskedAction(action), null);
            }

            return true;
        }

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            return RequestMainThreadAction(() => _presenter.Show(request));
        }

        public bool ChangePresentation(MvxPresentationHint hint)
        {
            return RequestMainThreadAction(() => _presenter.ChangePresentation(hint));
        }
    }
}
