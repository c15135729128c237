using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Util;
using Beam.Agent.Core;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.Droid.Platform;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Beam.Agent.Droid
{
    /// <summary>
    /// Safe initialization of the mvvm cross environment
    /// </summary>
    public class SafeMvxInitializer
    {
        /// <summary>
        /// Place to store the waiting futures for each of the startup calls
        /// </summary>
        // ReSharper disable once IdentifierTypo
        private static List<TaskCompletionSource<bool>> _awaitingInitializers = null;
        /// <summary>
        /// Guards InitUser so the launch metric is tracked only once per process.
        /// </summary>
        private static bool _initialized = false;
        private static object _initUserLockObj = new object();
        const string AppCenterId = "<app-center-app-secret>";

        /// <summary>
        /// Make sure that the mvvm cross environment has been initialized.
        /// This methods handles the different init edge cases that
        /// can happen during a startup. 
        /// Removes the need to have questions about whether platform is
        /// or is not already initialized within the app service or an activity
        /// </summary>
        public static async Task SafeEnsureInitialized(Application application)
        {
            // A non-null list means another call is already initialising; this caller waits for it
            // to finish instead of starting again.
            if (_awaitingInitializers != null)
            {
                var tcs = new TaskCompletionSource<bool>();
                _awaitingInitializers.Add(tcs);
                Log.Debug(LogTags.Tag, $"SafeMvxInitializer: Adding waiter, waiting count = {_awaitingInitializers.Count}");
                await tcs.Task;
                return;
            }

            Log.Debug(LogTags.Tag, "SafeMvxInitializer: No current waiters");
            // Creating the list marks initialisation as in progress for any later callers.
            _awaitingInitializers = new List<TaskCompletionSource<bool>>();

            // Retries once a second, forever, as long as setup keeps throwing MvxException; other
            // exceptions escape to the caller and to the waiters, and the list is cleared so later
            // calls start afresh.
            while (true)
            {
                try
                {
                    // Set up crash and analytics reporting
                    InitCrashReportsAndAnalytics(application);

                    // Init the mvvmxross platform
                    Log.Debug(LogTags.Tag, $"SafeEnsureInitialized: Trying EnsureInitialized()");
                    // Uses the global Application.Context rather than the passed application.
                    MvxAndroidSetupSingleton.EnsureSingletonAvailable(Application.Context).EnsureInitialized();

                    // Record the user in the analytics system
                    InitUser();

                    // If we got here then we have initialized and we need to notify
                    // any waiters
                    if (_awaitingInitializers != null)
                    {
                        // make a copy, as the Post() may run after we've reset _awaitingInitializers to null
                        // ReSharper disable once InconsistentNaming
                        var copy = _awaitingInitializers;
                        // Cleared before the waiters are released, so calls made after this point
                        // start a fresh initialisation instead of joining this one.
                        _awaitingInitializers = null;

                        Log.Debug(LogTags.Tag, $"SafeEnsureInitialized: Success, posting completion result to {copy.Count} waiters");
                        // Completes the waiters on the application's synchronization context, so
                        // their continuations resume there.
                        Application.SynchronizationContext.Post(ignored =>
                        {
                            foreach (var waiter in copy)
                            {
                                waiter.SetResult(true);
                            }
                        }, null);
                    }
                    return;
                }
                catch (MvxException mvxException)
                {
                    // assuming it is 'Multiple initialize calls made'
                    Log.Debug(LogTags.Tag,
                        "Caught MvxException, assuming it is 'Multiple initialize calls made': " + mvxException);
                }
                catch (Exception exception)
                {
                    var copy = _awaitingInitializers;
                    _awaitingInitializers = null;
                    copy?.ForEach(waiter => waiter.TrySetException(exception));
                    throw;
                }

                // Waits before retrying so a setup already running elsewhere has time to finish.
                await Task.Delay(TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// Initializes the crash reporting and analytics services
        /// </summary>
        /// <param name="application"></param>
        private static async void InitCrashReportsAndAnalytics(Application application)
        {
            // Get the preference
            var preferences = new AgentSettings();
            // When reporting is disabled, App Center is never started, so analytics and crash
            // capture stay off for this process.
            if (!preferences.SendCrashReports)
            {
                Log.Debug(LogTags.Tag, "Sending of crash reports is disabled. Do not initialize collecting crashes and metrics");
                return;
            }

            Log.Debug(LogTags.Tag, "Initialize crash reports, and analytics system");
            // Called on every SafeEnsureInitialized retry.
            AppCenter.Start(AppCenterId, typeof(Analytics), typeof(Crashes));

            // Clear any user id
            AppCenter.SetUserId(string.Empty);
            
            // And enable the reporting
            await AppCenter.SetEnabledAsync(true);
        }

        /// <summary>
        /// Initializes the user details
        /// </summary>
        private static void InitUser()
        {
            // If we have already been initialized then we are done
            if (_initialized)
                return;

            // Double-checked lock: the first check skips locking once set, the second stops two
            // threads from both passing.
            lock (_initUserLockObj)
            {
                // Check again, relying on the lock now
                if (_initialized)
                    return;

                // Set before the metric is sent, so a failure below is not retried.
                _initialized = true;
            }

            // Track if this is the first time the user has been running beam
            var appSettings = Mvx.Resolve<IAgentApplicationSettings>();
            var metrics = Mvx.Resolve<Common.Core.Logs.IMetrics>();

            // IsFirstRun is true only if no id is stored or this instance generated one, so
            // reading it does not create an id itself.
            metrics.Track(appSettings.IsFirstRun ? "beam.first.run" : "beam.start");
        }
    }
}
