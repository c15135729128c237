/*
 * Shows view models as Android activities, and starts them in a fresh task when the request asks
 * for it.
 */
using Android.Content;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;

namespace Beam.Agent.Droid
{
	public class NavigationHistoryPresenter : MvxAndroidViewPresenter
	{
		// Clears the navigation stack when the request asks for it.
		public override void Show(MvxViewModelRequest request)
		{
			if (request != null
				&& request.PresentationValues != null
				&& request.PresentationValues.ContainsKey("ClearBackStack"))
			{
				var intent = CreateIntentForRequest(request);
				// ClearTask with NewTask removes the task's existing activities before the new one
				// starts, so Back cannot return to them.
				intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
				this.Show(intent);
				return;
			}
			base.Show(request);
		}
	}
}
