using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using Beam.Agent.Core;
using Beam.Agent.Core.Connection.Bluetooth;
using Beam.Agent.Core.Services;
using Beam.Agent.Core.SmsHandler;
using Beam.Agent.Droid.ConnectionService;
using Beam.Agent.Droid.Converters;
using Beam.Agent.Droid.Services;
using Beam.Agent.Droid.SmsHandler;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Sms;
using Beam.Common.Droid.Converters;
using Beam.Tests.Phone;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.Core;
using Xunit;

namespace Beam.Tests
{
    /// <summary>
    /// Droid rules that need no running app: the value converters the layouts bind through, the
    /// queue that matches sent text messages with their results, the service initializer, the
    /// notifications and the connection listener's restarts.
    /// </summary>
    public class DroidRuleTests
    {
        /// <summary>Calls the converter as the binding does, through its untyped interface.</summary>
        private static object Convert(IMvxValueConverter converter, object value, object parameter = null)
        {
            return converter.Convert(value, typeof(object), parameter, CultureInfo.InvariantCulture);
        }

        [Theory]
        [InlineData(DeviceConnectionState.Connected, "Connected")]
        [InlineData(DeviceConnectionState.Connecting, "Connecting")]
        [InlineData(DeviceConnectionState.ConnectableDiscoverable, "Discoverable")]
        [InlineData(DeviceConnectionState.LostConnection, "Connection lost")]
        [InlineData(DeviceConnectionState.Disconnected, "Disconnected")]
        public void ConnectionStateToTextGivesEachStatesResourceTextAndDisconnectedForTheRest(DeviceConnectionState state, string text)
        {
            InProcessDevice.Boot();

            Assert.Equal(text, Convert(new ConnectionStateToTextConverter(), state));
        }

        [Theory]
        [InlineData(DeviceConnectionState.Connected, "Connected", true)]
        [InlineData(DeviceConnectionState.Connecting, "Connected", false)]
        [InlineData(DeviceConnectionState.Connected, "NoSuchState", false)]
        [InlineData(null, "Connected", false)]
        [InlineData(DeviceConnectionState.Connected, null, false)]
        public void EnumVisibleIfEqualShowsOnlyTheNamedMemberAndEnumHideIfEqualIsItsOpposite(object value, string name, bool visible)
        {
            Assert.Equal(visible, Convert(new EnumVisibleIfEqualConverter(), value, name));
            Assert.Equal(!visible, Convert(new EnumHideIfEqualConverter(), value, name));
        }

        [Theory]
        [InlineData(true, ViewStates.Visible)]
        [InlineData(false, ViewStates.Invisible)]
        public void BoolToVisibleInvisibleKeepsTheLayoutSpaceOfAHiddenView(bool value, ViewStates state)
        {
            Assert.Equal(state, Convert(new BoolToVisibleInvisibleConverter(), value));
        }

        [Fact]
        public async Task SendSmsQueueCompletesOnlyTheTaskOfTheResultsMessageAndIgnoresUnknownIds()
        {
            var queue = new SendSmsQueue();
            var first = queue.Put(1);
            var second = queue.Put(2);

            queue.SetResult(2, SmsState.Sent);
            queue.SetResult(3, SmsState.GenericFailure);
            queue.SetResult(2, SmsState.GenericFailure);

            Assert.Equal(SmsState.Sent, await second);
            Assert.False(first.IsCompleted);
            queue.SetResult(1, SmsState.RadioOff);
            Assert.Equal(SmsState.RadioOff, await first);
            Assert.False(queue.Put(2).IsCompleted);
        }

        [Fact]
        public void AConnectionAfterDestroyRegistersTheSmsServicesAgain()
        {
            InProcessDevice.Boot();
            var registrations = 0;
            EventHandler<ConnectionStateEventArgs> stateChanged = null;
            var notifier = Fake<ISmsNotifier>.Create((name, args) => name == "TryRegister" ? (object)registrations++ : null);
            var connectionManager = Fake<IConnectionManager>.Create((name, args) =>
                name == "add_ConnectionStateChanged" ? stateChanged = (EventHandler<ConnectionStateEventArgs>)args[0] : null);
            var dispatcher = Fake<IMvxMainThreadDispatcher>.Create((name, args) =>
            {
                ((Action)args[0])();
                return true;
            });
            var initializer = new ServiceInitializer(notifier, Fake<IBluetoothStatusManager>.Create(), Fake<IConnectionListener>.Create(),
                new SendSmsQueue(), connectionManager, dispatcher, Fake<ILogger>.Create());

            stateChanged(null, new ConnectionStateEventArgs(null, DeviceConnectionState.Connecting, DeviceConnectionState.Connected));
            initializer.Destroy();
            stateChanged(null, new ConnectionStateEventArgs(null, DeviceConnectionState.Connecting, DeviceConnectionState.Connected));

            Assert.Equal(2, registrations);
        }

        [Theory]
        [InlineData(NotificationType.Announcement)]
        [InlineData(NotificationType.Investigation)]
        public void NotifyBuildsTheAnnouncementAndInvestigationNotifications(NotificationType type)
        {
            InProcessDevice.Boot();
            var manager = new Beam.Agent.Droid.NotificationBar.NotificationManager(Fake<IStringResourceProvider>.Create(), null);

            Assert.Null(Record.Exception(() => manager.Notify("Beam", "News", type)));
        }

        [Fact]
        public async Task AConnectionListenerDestroyedWhileARestartWaitsInItsDelayDoesNotListenAgain()
        {
            EventHandler<ConnectionStateEventArgs> changed = null;
            var listens = 0;
            var manager = Fake<IAgentConnectionManager>.Create((name, args) =>
            {
                if (name == "add_ConnectionStateChanged")
                {
                    changed += (EventHandler<ConnectionStateEventArgs>)args[0];
                }
                else if (name == nameof(IAgentConnectionManager.ListenForIncomingConnections))
                {
                    Interlocked.Increment(ref listens);
                }

                return null;
            });
            var bluetooth = Fake<IBluetoothStatusManager>.Create((name, args) => name == "get_IsEnabled" || name == "get_HasAdapter" ? true : null);
            var listener = new ConnectionListener(manager, bluetooth, Fake<IConnectionChangedNotifier>.Create(), Fake<ILogger>.Create(), 1000);
            listener.Initialize();

            changed(manager, new ConnectionStateEventArgs(null, DeviceConnectionState.Connected, DeviceConnectionState.LostConnection));
            await Task.Delay(300);
            listener.OnDestroy();
            await Task.Delay(1500);

            Assert.Equal(0, listens);
        }
    }
}
