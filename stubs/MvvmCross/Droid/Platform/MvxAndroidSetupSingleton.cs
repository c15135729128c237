// Stand-in for MvvmCross 3.5 (Cirrious.MvvmCross.Droid): Cirrious.MvvmCross.Droid.Platform.MvxAndroidSetupSingleton. Written from this project's callers.
using System;
using System.Linq;
using System.Threading;
using Android.Content;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.Droid.Views;

namespace Cirrious.MvvmCross.Droid.Platform
{
    /// <summary>
    /// Holds the app's one Setup and runs its initialisation once, either synchronously
    /// (<see cref="EnsureInitialized"/>) or from the splash screen with the secondary part on a pool thread.
    /// </summary>
    public class MvxAndroidSetupSingleton
    {
        private static readonly object SyncRoot = new object();
        private static MvxAndroidSetupSingleton _instance;

        private readonly MvxAndroidSetup _setup;
        private bool _initializationStarted;
        private bool _initialized;
        private MvxSplashScreenActivity _currentSplashScreen;

        private MvxAndroidSetupSingleton(MvxAndroidSetup setup)
        {
            _setup = setup;
        }

        /// <summary>
        /// Creates the singleton on first use with the non-abstract MvxAndroidSetup subclass named
        /// "Setup" found in the loaded assemblies.
        /// </summary>
        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            lock (SyncRoot)
            {
                if (_instance == null)
                {
                    var setupType = FindSetupType();
                    _instance = new MvxAndroidSetupSingleton((MvxAndroidSetup)Activator.CreateInstance(setupType, applicationContext));
                }

                return _instance;
            }
        }

        /// <summary>
        /// Runs the whole initialisation on this thread unless done; throws while another one runs.
        /// </summary>
        public void EnsureInitialized()
        {
            lock (SyncRoot)
            {
                if (_initialized)
                {
                    return;
                }

                if (_initializationStarted)
                {
                    throw new MvxException("Multiple initialize calls made");
                }

                _initializationStarted = true;
            }

            _setup.InitializePrimary();
            _setup.InitializeSecondary();
            lock (SyncRoot)
            {
                _initialized = true;
            }
        }

        /// <summary>
        /// Primary initialisation here, secondary on a pool thread; the splash screen hears when
        /// it is complete (at once if it already is).
        /// </summary>
        public void InitializeFromSplashScreen(MvxSplashScreenActivity splashScreen)
        {
            lock (SyncRoot)
            {
                _currentSplashScreen = splashScreen;
                if (_initializationStarted)
                {
                    if (!_initialized)
                    {
                        return;
                    }
                }
                else
                {
                    _initializationStarted = true;
                    splashScreen = null;
                }
            }

            if (splashScreen != null)
            {
                splashScreen.InitializationComplete();
                return;
            }

            _setup.InitializePrimary();
            ThreadPool.QueueUserWorkItem(ignored =>
            {
                _setup.InitializeSecondary();
                MvxSplashScreenActivity current;
                lock (SyncRoot)
                {
                    _initialized = true;
                    current = _currentSplashScreen;
                }

                current?.InitializationComplete();
            });
        }

        internal void RemoveSplashScreen(MvxSplashScreenActivity splashScreen)
        {
            lock (SyncRoot)
            {
                if (_currentSplashScreen == splashScreen)
                {
                    _currentSplashScreen = null;
                }
            }
        }

        private static Type FindSetupType()
        {
            var candidates = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .SelectMany(assembly =>
                {
                    try
                    {
                        return assembly.GetTypes();
                    }
                    catch (System.Reflection.ReflectionTypeLoadException exception)
                    {
                        return exception.Types.Where(type => type != null).ToArray();
                    }
                })
                .Where(type => type.Name == "Setup" && !type.IsAbstract && typeof(MvxAndroidSetup).IsAssignableFrom(type))
                .ToList();
            if (candidates.Count != 1)
            {
                throw new MvxException("Expected one non-abstract MvxAndroidSetup subclass named Setup in the loaded assemblies, found "
                    + candidates.Count);
            }

            return candidates[0];
        }
    }
}
