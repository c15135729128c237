// Stand-in for MvvmCross 3.5 (Cirrious.MvvmCross.Droid): Cirrious.MvvmCross.Droid.Platform.MvxAndroidSetup. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Droid.Platform
{
    /// <summary>
    /// The app's bootstrap. Primary initialisation: first chance, debug trace, platform services
    /// (current top activity). Secondary: the app, views, view dispatcher, navigation serializer,
    /// value converters.
    /// </summary>
    public abstract class MvxAndroidSetup
    {
        private IMvxApplication _app;

        protected MvxAndroidSetup(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        protected Context ApplicationContext { get; }

        /// <summary>
        /// Where converters are looked up by class name: the App's assembly and this Setup's assembly.
        /// </summary>
        protected virtual List<Assembly> ValueConverterAssemblies
        {
            get { return new List<Assembly> { _app.GetType().Assembly, GetType().Assembly }; }
        }

        protected virtual void InitializeFirstChance()
        {
        }

        protected abstract IMvxApplication CreateApp();

        protected virtual IMvxTrace CreateDebugTrace()
        {
            throw new NotSupportedException("MvxAndroidSetup.CreateDebugTrace");
        }

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter()
        {
            return new MvxAndroidViewPresenter();
        }

        internal void InitializePrimary()
        {
            InitializeFirstChance();
            Mvx.RegisterSingleton<IMvxTrace>(CreateDebugTrace());

            var monitor = new MvxAndroidLifetimeMonitor();
            MvxAndroidLifetimeMonitor.Current = monitor;
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(monitor);
        }

        internal void InitializeSecondary()
        {
            _app = CreateApp();
            _app.Initialize();
            Mvx.RegisterSingleton(_app);

            MvxViewsContainer.Current = new MvxViewsContainer(GetType().Assembly, _app.GetType().Assembly);

            var dispatcher = new MvxAndroidViewDispatcher(CreateViewPresenter());
            Mvx.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);

            Mvx.RegisterSingleton<IMvxNavigationSerializer>(new MvxNavigationSerializer());

            MvxLayoutBinder.Converters = MvxValueConverterRegistry.FromAssemblies(ValueConverterAssemblies);
        }
    }
}
