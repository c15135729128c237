using System.Globalization;
using System.Threading.Tasks;
using Android.Views;
using Beam.Agent.Droid.Converters;
using Beam.Agent.Droid.SmsHandler;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Sms;
using Beam.Common.Droid.Converters;
using Beam.Tests.Phone;
using Cirrious.CrossCore.Converters;
using Xunit;

namespace Beam.Tests
{
    /// <summary>
    /// Droid rules that need no running app: the value converters the layouts bind through, and
    /// the queue that matches sent text messages with their results.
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
    }
}
