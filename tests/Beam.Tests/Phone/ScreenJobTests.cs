using System;
using System.Collections.Generic;
using Xunit;

namespace Beam.Tests.Phone
{
    /// <summary>The screens' jobs on the phone, driven by tap and type and read off the screen, settings and recorded intents.</summary>
    public class ScreenJobTests
    {
        private const string PermissionNotice = "needs more permissions";

        [Fact]
        public void DeniedPermissionsPostTheNoticeShowThePermissionsScreenAndAllowingInAppSettingsReturnsToStartup()
        {
            using var phone = PhoneProcess.Start();
            phone.AcceptPolicy();
            phone.WaitFor("READ_SMS");
            phone.Send("deny");

            phone.WaitFor("Screen: PermissionsView", s => s.Contains(PermissionNotice));
            phone.Send("tap Open settings");
            phone.WaitFor("Dialog (app-settings)");
            Assert.Contains("action=android.settings.APPLICATION_DETAILS_SETTINGS data=package:beam.agent.droid", phone.ReadData("intents.log"));
            phone.Send("allow");

            phone.WaitFor("Screen: StartupView", s => !s.Contains(PermissionNotice) && !s.Contains("Dialog"));
        }

        [Fact]
        public void StartupSwitchesBluetoothGoesDiscoverableFor120SecondsFollowsTheConnectionAndOpensSettings()
        {
            using var bare = PhoneProcess.Start(environment: new Dictionary<string, string> { ["PHONE_BLUETOOTH_ADAPTER"] = "none" });
            bare.AcceptPolicy();
            using var phone = PhoneProcess.StartAtStartupScreen();
            phone.Send("tap Bluetooth");
            phone.WaitFor("Switch [off] \"Bluetooth\"", s => s.Contains("\"Bluetooth is off\"\n"));
            phone.Send("tap Bluetooth");
            phone.WaitFor("Switch [on] \"Bluetooth\"", s => s.Contains("\"Bluetooth is off\" (gone)"));

            phone.Send("tap Make discoverable");
            phone.WaitFor("Dialog (discoverable)");
            Assert.Contains("REQUEST_DISCOVERABLE", phone.ReadData("intents.log"));
            phone.Send("allow");
            var screen = phone.WaitFor("\"Discoverable\"");
            Assert.Contains("#RippleImageView image logo animating", screen);
            Assert.Contains("Button \"Make discoverable\" (disabled)", screen);
            phone.Send("clock 121");
            phone.WaitFor("Button \"Make discoverable\"\n", s => s.Contains("RippleImageView image logo (gone)"));

            using (DesktopClient.ConnectAndHandshake(phone.Port))
            {
                phone.WaitFor("\"Connected\"", s => s.Contains("TextView \"Desktop\"") && s.Contains("image device_icon_connected"));
            }

            phone.WaitFor("\"Disconnected\"");
            phone.Send("tap settingsImage");
            phone.WaitFor("Screen: SettingsView");
            bare.WaitForOutput("can not start\n  Your device does not support Bluetooth");
        }

        [Fact]
        public void SettingsSwitchesTakeEffectTenTapsUnlockTestModeAndSendLogsStartsTheChooser()
        {
            using var phone = PhoneProcess.StartAtStartupScreen();
            phone.Send("tap settingsImage");
            phone.WaitFor("TextView #AppVersion \"v0.0.52 (52)\"");
            phone.Send("tap Enable logging");
            phone.Send("tap Send crash reports");
            phone.WaitFor("Switch [on] \"Enable logging\"", s => s.Contains("Switch [off] \"Send crash reports\""));
            Assert.Contains("EnableLogging_key=True", phone.ReadData("settings.txt"));
            Assert.Contains("SendCrashReports_key=False", phone.ReadData("settings.txt"));
            Assert.EndsWith("enabled false\n", phone.ReadData("appcenter.log"));
            phone.Send("tap Send logs");

            var intent = WaitForData(phone, "intents.log", "CHOOSER");
            Assert.Contains("action=android.intent.action.SEND_MULTIPLE", intent);
            Assert.Contains("EMAIL=[support@example.com], android.intent.extra.SUBJECT=Beam Agent logs", intent);
            Assert.Contains("Beam Agent: 0.0.52 (52)", intent);
            Assert.Contains("STREAM=[content://beam.agent.droid.fileprovider/logs/beamlogs.txt]", intent);
            Assert.NotEmpty(phone.ReadData("files/Beam/beamlogs.txt"));

            for (var tap = 0; tap < 10; tap++)
            {
                phone.Send("tap AppVersion");
            }

            phone.WaitFor("Toast: Congratulation", s => s.Contains("Toast: You are '1' step(s)") && s.Contains("Switch [off] \"Registered as test device\"\n"));
            phone.Send("tap Registered as test device");
            phone.WaitFor("Switch [on] \"Registered as test device\"");
            Assert.Contains("IsRegisteredAsTestDevice_key=True", phone.ReadData("settings.txt"));

            phone.Send("tap Test phone");
            phone.WaitFor("Screen: SelfTestView");
            phone.Send("back");
            phone.WaitFor("Screen: SettingsView");
            phone.Send("back");
            phone.WaitFor("Screen: StartupView");
        }

        [Fact]
        public void SelfTestRunsItsFiveItemsOnTheOwnNumberShowsTheResultOpensDetailsResetsAndIsCancelledOnLeaving()
        {
            using var phone = PhoneProcess.StartAtStartupScreen(new Dictionary<string, string> { ["PHONE_MANUFACTURER"] = "xiaomi" });
            phone.Send("tap settingsImage");
            phone.WaitFor("Screen: SettingsView");
            phone.Send("tap Test phone");
            phone.WaitFor("Screen: SelfTestView");
            phone.Send("type PhoneNumber 12+34");
            phone.WaitFor("\"12+34\"", s => s.Contains("Button \"Run test\" (disabled)"));
            phone.Send("type PhoneNumber " + PhoneProcess.OwnNumber);
            phone.WaitFor("Button \"Run test\"\n");
            phone.Send("tap Run test");
            phone.WaitFor("\"SMS sent at\"\n", s => s.Contains(DateTime.Now.ToShortTimeString()) || s.Contains(DateTime.Now.AddMinutes(-1).ToShortTimeString()));

            // The icons follow their items' changes on the main looper, so the result may show a moment before the last icon.
            var screen = phone.WaitFor("\"The test partly passed.\"\n", s => ServiceJobTests.Count(s, "image Icon_Positive") == 4, seconds: 60);
            Assert.Equal(1, ServiceJobTests.Count(screen, "image Icon_Middle"));
            Assert.Contains("\"The test passed.\" (gone)", screen);
            Assert.Contains("ReceiveSmsNotificationVerification_key=1", phone.ReadData("settings.txt"));
            phone.Send("tap Details");
            WaitForData(phone, "intents.log", "action=android.intent.action.VIEW data=SOS_Log.txt#");

            phone.Send("tap Reset");
            phone.WaitFor("Button \"Run test\"\n", s => !s.Contains("Reset"));
            Assert.Contains("ReceiveSmsNotificationVerification_key=0", phone.ReadData("settings.txt"));

            phone.Send("tap Run test");
            phone.WaitFor("ProgressBar progress 0\n");
            phone.Send("back");
            phone.WaitFor("Screen: SettingsView");
            Assert.Contains("CompatibilityTestCancelled_key=True", phone.ReadData("settings.txt"));
        }

        /// <summary>Waits until a file of the phone's data folder holds the text, and returns the file.</summary>
        private static string WaitForData(PhoneProcess phone, string file, string text)
        {
            PhoneProcess.WaitUntil(() => phone.ReadData(file).Contains(text), 10);
            return phone.ReadData(file);
        }
    }
}
