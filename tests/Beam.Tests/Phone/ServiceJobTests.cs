using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Commands.Handshake;
using Beam.Common.Core.Connection.Handshake;
using Xunit;

namespace Beam.Tests.Phone
{
    /// <summary>
    /// BeamService's jobs on the phone: its notifications, the boot and update receivers, the restart alarm and
    /// the App Center records, read off the printed screen (shade, toasts), logcat.txt and appcenter.log.
    /// </summary>
    public class ServiceJobTests
    {
        private const string Running = ": Beam Agent is running (ongoing)";
        private const string Notice = "Beam Agent needs more permissions. Tap to grant them.";
        private static readonly Dictionary<string, string> NotLaunched = new Dictionary<string, string> { ["PHONE_LAUNCH"] = "none" };

        [Fact]
        public void TheForegroundNotificationShowsTheStartingTextThenTheConnectedDevice()
        {
            using var phone = PhoneProcess.StartAtStartupScreen();
            phone.WaitFor(Running);

            using var client = DesktopClient.ConnectAndHandshake(phone.Port);
            phone.WaitFor(": Connected to Desktop (ongoing)", s => s.Contains("Notification #11111 "));
        }

        [Fact]
        public void AClientRejectingTheAgentPostsUpdateNeededAndConnectAndDisconnectAreToldAndTheNoticeCleared()
        {
            using var phone = PhoneProcess.StartAtStartupScreen();
            using (var old = DesktopClient.Connect(phone.Port))
            {
                Assert.Equal(HandshakeState.ConnectionRequest, old.RequestConnection("0.0.60").State);
                old.Send(HandshakeCommand.ConnectionRejected(new Version(0, 0, 60), new Version(0, 0, 99), true));
                phone.WaitFor("Notification #1 Update needed: Update Beam Agent to connect to this device");
            }

            using (var client = DesktopClient.ConnectAndHandshake(phone.Port))
            {
                phone.WaitFor("Toast: Connected to Desktop", s => s.Contains("Notification #0 : Keeping connection to Desktop"));
            }

            phone.WaitFor("Toast: Disconnected from Desktop", s => !s.Contains("Notification #0 "));
        }

        [Fact]
        public void WithoutPermissionsAndNoScreenTheServicePostsTheNoticeWhichOpensPermissionsAndClearsOnceGranted()
        {
            using var phone = PhoneProcess.Start(environment: NotLaunched);
            phone.Send("boot");
            phone.WaitFor(": " + Notice + " (ongoing)", s => s.Contains("Screen: home"));
            Assert.Contains("event notify.user.lack.permissions", phone.ReadData("appcenter.log"));

            phone.Send("tap " + Notice);
            phone.WaitFor("Screen: PermissionsView");
            phone.Send("tap Open settings");
            phone.WaitFor("Dialog (app-settings)");
            phone.Send("tap Allow all");
            phone.WaitFor("Screen: StartupView", s => s.Contains(Running) && !s.Contains(Notice));
        }

        [Fact]
        public void BootAndUpdateBroadcastsStartTheServiceListeningWithNoScreenShown()
        {
            using var booted = PhoneProcess.Start(environment: NotLaunched);
            using var updated = PhoneProcess.Start(environment: NotLaunched);
            booted.WaitFor("Screen: home");
            Assert.DoesNotContain("Notification", booted.Screen);
            Parallel.ForEach(new[] { (booted, "boot"), (updated, "update") }, pair =>
            {
                var (phone, broadcast) = pair;
                phone.Send(broadcast);
                phone.WaitFor("Notification #11111", s => s.StartsWith("Screen: home (no app activity)"));
                using var client = DesktopClient.Connect(phone.Port);
                var answer = client.RequestConnection("0.0.60");
                Assert.Equal("0.0.52", answer.CurrentVersion);
                Assert.False(answer.PermissionsGranted);
            });
        }

        [Fact]
        public void ASwipedTaskHasTheAlarmStartTheServiceAgainAfterAMinuteWhichTheRunningServiceIgnores()
        {
            using var phone = PhoneProcess.StartAtStartupScreen();
            phone.WaitFor(Running);
            phone.Send("swipe");
            phone.WaitFor("Screen: home", s => s.Contains(Running));
            PhoneProcess.WaitUntil(() => phone.ReadData("logcat.txt").Contains("Schedule service restart in '60' seconds"));
            var commands = Commands(phone);
            var starts = Starts(phone);

            phone.Send("clock 50");
            Thread.Sleep(1000);
            Assert.Equal(commands, Commands(phone));
            phone.Send("clock 15");
            PhoneProcess.WaitUntil(() => Commands(phone) == commands + 1);
            PhoneProcess.WaitUntil(() => phone.ReadData("logcat.txt").Contains("already running. Ignore request"), 5);
            Assert.Equal(starts, Starts(phone));
        }

        [Fact]
        public void AppCenterRecordsMetricsAndLoggedErrorsUntilCrashReportsAreSwitchedOff()
        {
            using var phone = PhoneProcess.StartAtStartupScreen();
            SendUnparsableVersion(phone);
            PhoneProcess.WaitUntil(() => phone.ReadData("appcenter.log").Contains("{Message:=HandshakeHandler -> Unexpected exception. Disconnect!}"));
            var log = phone.ReadData("appcenter.log");
            Assert.StartsWith("start <app-center-app-secret> Analytics,Crashes", log);
            Assert.Contains("event beam.first.run {test.device=false,phone.brand=generic}", log);

            phone.Send("tap settingsImage");
            phone.WaitFor("Screen: SettingsView");
            phone.Send("tap Send crash reports");
            PhoneProcess.WaitUntil(() => phone.ReadData("appcenter.log").EndsWith("enabled false" + Environment.NewLine));
            SendUnparsableVersion(phone);
            PhoneProcess.WaitUntil(() => Count(phone.ReadData("logcat.txt"), "Unexpected exception. Disconnect!") == 2);
            Assert.EndsWith("enabled false" + Environment.NewLine, phone.ReadData("appcenter.log"));
        }

        /// <summary>A client whose ConnectionRequest carries a version the agent cannot parse.</summary>
        private static void SendUnparsableVersion(PhoneProcess phone)
        {
            using var client = DesktopClient.Connect(phone.Port);
            var request = HandshakeCommand.ConnectionRequest(new Version(0, 0, 60), new Version(0, 0, 52), "", "TestClient");
            request.CurrentVersion = "not-a-version";
            client.Send(request);
            PhoneProcess.WaitUntil(() => client.IsLost);
        }

        /// <summary>How many start commands BeamService has received, from the phone's log.</summary>
        private static int Commands(PhoneProcess phone) => Count(phone.ReadData("logcat.txt"), "BeamService -> OnStartCommand");

        /// <summary>How often BeamService has started, from the phone's log.</summary>
        private static int Starts(PhoneProcess phone) => Count(phone.ReadData("logcat.txt"), "BeamService -> Starting service...");

        /// <summary>How often the part occurs in the text.</summary>
        internal static int Count(string text, string part) => text.Split(part).Length - 1;
    }
}
