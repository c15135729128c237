/*
 * Configures MvvmCross for the Android app and fills its IoC container with the settings, logging,
 * Bluetooth, SMS, handshake, connection, command and self-test services. Most of the work happens
 * in InitializeFirstChance, which registers services in an order where each Mvx.Resolve or
 * immediate construction asks only for types registered above it. Several objects are registered
 * under two interfaces so that both resolve to the same instance. The Bluetooth adapter wrapper,
 * the Bluetooth connection and the logger are shared between the objects built here. The private
 * helpers register the logger, the command handler service and the self-test manager, and clear
 * leftover notifications at the end.
 */
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Beam.Agent.Core;
using Beam.Agent.Core.Connection.Bluetooth;
using Beam.Agent.Core.Connection.Handshake;
using Beam.Agent.Core.SelfTest;
using Beam.Agent.Core.Services;
using Beam.Agent.Core.SmsHandler;
using Beam.Agent.Core.Utils;
using Beam.Agent.Droid.ConnectionService;
using Beam.Agent.Droid.Metrics;
using Beam.Agent.Droid.NotificationBar;
using Beam.Agent.Droid.Permissons;
using Beam.Agent.Droid.Services;
using Beam.Agent.Droid.SelfTest;
using Beam.Agent.Droid.SmsHandler.ConversationThreadProviders;
using Beam.Agent.Droid.Utils;
using Beam.Common.Core;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Connection.Bluetooth.Fake;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Converters;
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Services;
using Beam.Common.Core.Sms;
using Beam.Common.Droid;
using Beam.Common.Droid.Connection.Bluetooth;
using Beam.Common.Droid.Converters;
using Beam.Common.Droid.Helpers;
using Beam.Common.Droid.Model;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.IoC;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Beam.Agent.Droid.SmsHandler;
using Beam.Common.Core.Connection;

namespace Beam.Agent.Droid
{
    public class Setup : MvxAndroidSetup
    {
        public Setup(Context applicationContext)
            : base(applicationContext)
        {
        }

        /// <summary>
        /// Adds the assemblies that hold InvertBooleanValueConverter and
        /// ConnectionStateToTextConverter to the ones the framework scans for value converters.
        /// </summary>
        protected override List<Assembly> ValueConverterAssemblies
        {
            get
            {
                var list = base.ValueConverterAssemblies;
                list.Add(typeof(InvertBooleanValueConverter).Assembly);
                list.Add(typeof(ConnectionStateToTextConverter).Assembly);
                return list;
            }
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            var navigationHistoryPresenter = new NavigationHistoryPresenter();
            // The presenter is also registered as IMvxViewPresenter, so code that resolves that
            // interface gets the same instance the framework uses.
            Mvx.RegisterSingleton<IMvxViewPresenter>(navigationHistoryPresenter);

            return navigationHistoryPresenter;
        }

        protected override IMvxApplication CreateApp()
        {
            return new Core.App();
        }

        protected override IMvxTrace CreateDebugTrace()
        {
            return new DebugTrace();
        }

        protected override void InitializeFirstChance()
        {
            base.InitializeFirstChance();
            // One AgentSettings object backs both IAgentApplicationSettings and ISettingsBase, and
            // one AndroidActivityProvider backs both IActivityProvider and IActivityUpdater, so a
            // change seen through one interface is seen through the other.
            var applicationSettings = new AgentSettings();
            var activityProvider = new AndroidActivityProvider();

            Mvx.RegisterSingleton<IAgentApplicationSettings>(applicationSettings);
            Mvx.RegisterSingleton<ISettingsBase>(applicationSettings);
            // RegisterType gives a new AndroidMessageBox on every resolve rather than one shared
            // instance.
            Mvx.RegisterType<IMessageBox, AndroidMessageBox>();
            Mvx.RegisterSingleton<IActivityProvider>(activityProvider);
            Mvx.RegisterSingleton<IActivityUpdater>(activityProvider);
            Mvx.RegisterSingleton<IStringResourceProvider>(new StringResourceProvider(ApplicationContext));

            // IConnectionManager is not registered until further down, so the manager receives the
            // Resolve method itself as a factory instead of a resolved instance; calling that
            // factory before the registration would fail.
            Mvx.RegisterSingleton<INotificationManager>(
                new NotificationManager(Mvx.Resolve<IStringResourceProvider>(),
                    Mvx.Resolve<IConnectionManager>));

            // Lazy registrations build their instance on first resolve; the two interface
            // registrations below resolve the concrete PermissionManager, so all three types share
            // one object.
            Mvx.LazyConstructAndRegisterSingleton<IServiceInitializer, ServiceInitializer>();
            Mvx.LazyConstructAndRegisterSingleton<PermissionManager, PermissionManager>();
            Mvx.LazyConstructAndRegisterSingleton<Core.Services.IPermissionManager>(Mvx.Resolve<PermissionManager>);
            Mvx.LazyConstructAndRegisterSingleton<IPermissionResultReciver>(Mvx.Resolve<PermissionManager>);

            // RegisterLogger resolves IAgentApplicationSettings, so it must run after the settings
            // registration, and the ILogger resolved below exists only after it.
            RegisterLogger();

            // ConstructAndRegisterSingleton builds the instance immediately and resolves its
            // constructor parameters from the container, so those dependencies must already be
            // registered.
            Mvx.ConstructAndRegisterSingleton<IMainThreadDispatcher, MainThreadDispatcher>();
            Mvx.RegisterType<IApplicationVersion, AgentApplicationVersion>();
            Mvx.ConstructAndRegisterSingleton<ISystemInfo, SystemInfo>();
            Mvx.ConstructAndRegisterSingleton<IMetrics, Metrics.Metrics>();
            Mvx.ConstructAndRegisterSingleton<IFeatureVersionVerificator, FeatureVersionVerificator>();
            Mvx.RegisterType<Common.Core.ICellPhone, AndroidCellPhone>();
            Mvx.RegisterType<ITimerFactory, DefaultTimerFactory>();
            var logger = Mvx.Resolve<ILogger>();
            logger.Info("Setup -> Register types and interfaces");
            Mvx.ConstructAndRegisterSingleton<IWebBrowser, WebBrowser>();
            Mvx.RegisterType<IMessageBox, AndroidMessageBox>();
            Mvx.ConstructAndRegisterSingleton<IMmsDownloadedTracker, Core.SmsHandler.MmsDownloadedTracker>();
            Mvx.LazyConstructAndRegisterSingleton<ISendingSmsStatusQueue, SmsHandler.SendSmsQueue>();

            // The same adapter wrapper is given to the status manager and to the incoming socket
            // provider.
            var adapterWrapper = new BluetoothAdapterWrapper(Android.Bluetooth.BluetoothAdapter.DefaultAdapter, activityProvider);

            var bluetoothStatusManager = new BluetoothStatusManager(adapterWrapper,
                new BluetoothStatusChangedBroadcastReceiver(),
                new BluetoothScanModeChangedBroadcastReceiver(), Mvx.Resolve<ILogger>());
            Mvx.RegisterSingleton<IBluetoothStatusManager>(bluetoothStatusManager);

            // This single connection instance goes to the protocol state factory and to the
            // connection manager, so the handshake and the connection share one channel.
            var bluetoothConnection = new BluetoothConnection(logger);
            Mvx.RegisterSingleton<IBluetoothConnection>(bluetoothConnection);


            Mvx.RegisterType<IAgentSmsSenderFactory, AgentSmsSenderFactory>();
            Mvx.ConstructAndRegisterSingleton<ISmsNotifier, AndroidSmsWatcher>();
            Mvx.RegisterType<IAndroidSmsManagerWrapper, AndroidSmsManagerWrapper>();
            Mvx.ConstructAndRegisterSingleton<AgentSmsManager, AgentSmsManager>();
            Mvx.RegisterType<IConversationThreadProviderBuilder, ConversationThreadProviderBuilder>();

            // The factory is built eagerly here, so the feature version verifier and the
            // permission manager registered above are resolved now.
            Mvx.RegisterSingleton<IConversationProviderFactory>(
                new ConversationProviderFactory(logger, ApplicationContext,
                    Mvx.Resolve<IFeatureVersionVerificator>(),
                    Mvx.Resolve<Core.Services.IPermissionManager>()));

            Mvx.ConstructAndRegisterSingleton<ISyncManager, AgentSyncManager>();

            // The handshake handler is registered as both IHandshakeHandler and
            // IProtocolHandlerService, and the connection manager below resolves it through the
            // first of these.
            var handshakeHandler = new AgentHandshakeHandler(logger,
                new ProtocolStateFactory(logger, bluetoothConnection, new VersionValidator(Mvx.Resolve<IApplicationVersion>()),
                    Mvx.Resolve<IAgentApplicationSettings>(), Mvx.Resolve<IMetrics>(), Mvx.Resolve<Core.Services.IPermissionManager>()), HandshakeHandlerBase.HandshakeTimeout);

            Mvx.RegisterSingleton<IHandshakeHandler>(handshakeHandler);
            Mvx.RegisterSingleton<IProtocolHandlerService>(handshakeHandler);

            var connectionManager = new AgentConnectionManager(new IncommingConnectionSocketProvider(adapterWrapper, logger),
                logger,
                Mvx.Resolve<IHandshakeHandler>(), bluetoothConnection);

            // From here on, the deferred IConnectionManager lookup passed to the notification
            // manager can succeed.
            Mvx.RegisterSingleton<IConnectionManager>(connectionManager);
            Mvx.RegisterSingleton<IAgentConnectionManager>(connectionManager);

            // The command handler needs the SMS sender factory, the agent connection manager and
            // the sync manager registered above, and the self-test registration after it needs the
            // command handler.
            RegisterCommandHandler();
            Mvx.ConstructAndRegisterSingleton<IConnectionChangedNotifier, ConnectionChangedNotifier>();
            Mvx.ConstructAndRegisterSingleton<IConnectionListener, ConnectionListener>();

            Mvx.ConstructAndRegisterSingleton<ICommandListenerService, CommandListenerService>();
            RegisterCompatibilityTestManager();

            SerializeManager.Initialize();

            Mvx.ConstructAndRegisterSingleton<IEmailClient, Services.EmailClient>();

            // Runs last, after every service has been registered.
            ClearAllNotifications();
        }

        /// <summary>
        /// Registers one SelfTestManager as both INotificationTestManager and ISelfTestManager and
        /// hands it to the SMS notifier through Init; ICommandHandlerService, ISyncManager and
        /// ISmsNotifier must be registered first.
        /// </summary>
        private static void RegisterCompatibilityTestManager()
        {
            Mvx.ConstructAndRegisterSingleton<IPhoneBrandProvider, PhoneBrandProvider>();
            var testManager = new SelfTestManager(Mvx.Resolve<ILogger>(), Mvx.Resolve<Common.Core.Services.ICommandHandlerService>(), Mvx.Resolve<ISyncManager>(), Mvx.Resolve<IPhoneBrandProvider>(), Mvx.Resolve<IMainThreadDispatcher>());

            Mvx.RegisterSingleton<INotificationTestManager>(testManager);
            Mvx.RegisterSingleton<ISelfTestManager>(testManager);

            var smsNotifier = Mvx.Resolve<ISmsNotifier>();

            smsNotifier.Init(testManager);

            Mvx.ConstructAndRegisterSingleton<ICompatibilityTestMetricsCollector, CompatibilityTestMetricsCollector>();
        }

        /// <summary>
        /// Registers BeamLogger and the file log configuration, and turns file logging on or off
        /// from the EnableLogging setting as it reads at this moment.
        /// </summary>
        private static void RegisterLogger()
        {
            var agentApplicationSettings = Mvx.Resolve<IAgentApplicationSettings>();

            Mvx.ConstructAndRegisterSingleton<ILogger, BeamLogger>();

            Mvx.ConstructAndRegisterSingleton<IFileLoger, FileLogConfiguration>();
            var fileLogConfiguration = Mvx.Resolve<IFileLoger>();
            fileLogConfiguration.SetEnabledLogging(agentApplicationSettings.EnableLogging);

            var mvvmCrossLogger = Mvx.Resolve<ILogger>();
            // The resolved logger is also used and registered as ILogAppendersHandler; it gets an
            // Android log appender and a file appender, plus an AppCenter appender only when
            // SendCrashReports is on at setup.
            var logAppendersHandler = mvvmCrossLogger as ILogAppendersHandler;
            Mvx.RegisterSingleton(logAppendersHandler);
            logAppendersHandler.AddAppender(new AndroidLogAppender());
            // The cast holds because FileLogConfiguration is the type registered for IFileLoger
            // above.
            logAppendersHandler.AddAppender(new FileLogAppender((FileLogConfiguration)fileLogConfiguration));
            if (agentApplicationSettings.SendCrashReports)
            {
                logAppendersHandler.AddAppender(new AppCenterAppAppender());
            }

            // The cast to AgentSettings holds because InitializeFirstChance registers an
            // AgentSettings instance as IAgentApplicationSettings.
            var crashReportSettingsObserver = new CrashReportSettingsObserver((AgentSettings)agentApplicationSettings);
            Mvx.RegisterSingleton(crashReportSettingsObserver);
        }

        /// <summary>
        /// Registers a FakeSyncManager and adds it as an executor to the command handler service;
        /// IConnectionManager, IMessageBox and ICommandHandlerService must be registered before
        /// this is called.
        /// </summary>
        private static void RegisterFakeSyncManager(IFakeConnection bluetoothConnection)
        {
            var fakeSyncManager = new FakeSyncManager(bluetoothConnection, Mvx.Resolve<IConnectionManager>(), Mvx.Resolve<IMessageBox>());
            Mvx.RegisterSingleton(fakeSyncManager);
            var commandExecutorService = Mvx.Resolve<Common.Core.Services.ICommandHandlerService>();
            commandExecutorService.RegisterExecutor(fakeSyncManager);
        }

        private static void RegisterCommandHandler()
        {
            // The MMS reader uses the global application context, along with the permission
            // manager and version verifier registered earlier.
            var mmsReader = new MmsReader(Mvx.Resolve<ILogger>(), new SmsHelper(),
                Android.App.Application.Context.ApplicationContext, new ConversationColumnNames(),
                Mvx.Resolve<IFeatureVersionVerificator>(),
                Mvx.Resolve<Core.Services.IPermissionManager>());

            var executorBuilder = new AgentCommandExecutorBuilder(Mvx.Resolve<IAgentSmsSenderFactory>(),Mvx.Resolve<IAgentConnectionManager>(),
                Mvx.Resolve<ISyncManager>(), Mvx.Resolve<ILogger>(), Mvx.Resolve<IMetrics>(), mmsReader, Mvx.Resolve<IAgentApplicationSettings>());
            // Only the executors from BuildPermanentExecutors are handed to the service when it is
            // constructed.
            var commandHandlerService = new AgentCommandHandlerService(executorBuilder.BuildPermanentExecutors(),
                Mvx.Resolve<ILogger>());

            Mvx.RegisterSingleton<Common.Core.Services.ICommandHandlerService>(commandHandlerService);
        }

        private static void ClearAllNotifications()
        {
            var notificationManager = Mvx.Resolve<INotificationManager>();
            // Clears non-permanent notifications during setup, once all services are registered.
            notificationManager.ClearNonPermanentNotifications();
        }
    }
}
