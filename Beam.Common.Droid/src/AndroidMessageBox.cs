/*
 * Shows toasts and confirmation dialogs. All UI work is posted through the MvvmCross main-thread
 * dispatcher, so it runs on the main thread whatever thread calls it. Toasts use the application
 * context. Dialogs need the current top activity, which is resolved before the work is posted.
 */
using Beam.Common.Core;
using Android.Widget;
using Android.App;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.Core;

namespace Beam.Common.Droid
{
    public class AndroidMessageBox : IMessageBox
    {
        public void ShowMessage(string message)
        {   
            MvxSingleton<IMvxMainThreadDispatcher>.Instance.RequestMainThreadAction(() =>
            {   
                Toast.MakeText(Application.Context, message, ToastLength.Long).Show();
            });
        }

        public void ShowShortMessage(string message)
        {
            MvxSingleton<IMvxMainThreadDispatcher>.Instance.RequestMainThreadAction(() =>
            {
                Toast.MakeText(Application.Context, message, ToastLength.Short).Show();
            });
        }

        public void ShowConfirmDialog(string caption, string text, string confirm, System.Action<bool> callback)
        {
            // With a null cancel label no negative button is added, so the callback can only be
            // invoked with true.
            ShowConfirmDialog(caption, text, confirm, null, callback);
        }

        public void ShowConfirmDialog(string caption, string text, string confirm, string cancel,
            System.Action<bool> callback)
        {
            // The activity is looked up on the calling thread, so when there is none the
            // MvxException reaches the caller at once instead of being raised inside the posted
            // action.
            var current = Mvx.Resolve<IMvxAndroidCurrentTopActivity>();
            Activity act = current.Activity;
            if (act == null)
            {
                throw new MvxException("Cannot get current top activity");
            }

            MvxSingleton<IMvxMainThreadDispatcher>.Instance.RequestMainThreadAction(() =>
            {
                var builder = new AlertDialog.Builder(act)
                    .SetMessage(text)
                    .SetTitle(caption);

                builder.SetPositiveButton(confirm, (sender, args) => callback(true));
                // The negative button, and so any callback(false), exists only when a non-empty
                // cancel label is given.
                if (!string.IsNullOrEmpty(cancel))
                    builder.SetNegativeButton(cancel, (sender, args) => callback(false));

                builder.Show();
            });
        }
    }
}
