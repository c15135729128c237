using Xunit;

namespace Beam.Tests.Phone
{
    /// <summary>The app's start on the phone: first launch with the policy's link, the startup screen with the service, a second launch.</summary>
    public class StartTests
    {
        [Fact]
        public void FirstLaunchShowsThePolicyThenStartupWithTheServiceListeningAndASecondLaunchSkipsThePolicy()
        {
            string dataFolder;
            using (var phone = PhoneProcess.Start())
            {
                dataFolder = phone.DataFolder;
                phone.WaitFor("Dialog (permission)");
                phone.Send("allow");
                phone.WaitFor("Screen: PrivacyPolicyView");
                phone.Send("tap privacy policy");
                PhoneProcess.WaitUntil(() => phone.ReadData("intents.log").Contains("action=android.intent.action.VIEW data=https://example.com/privacy "), 10);
                phone.Send("tap Accept");

                phone.WaitFor("Screen: StartupView", s => s.Contains("Device name: Phone") && s.Contains("Notification #11111"));
                Assert.Contains("PrivacyPolicyConfirmed_key=True", phone.ReadData("settings.txt"));

                // The service listens shortly after it posts its notification; Connect waits for that.
                using var client = DesktopClient.Connect(phone.Port, seconds: 10);
            }

            using (var again = PhoneProcess.Start(dataFolder))
            {
                again.WaitFor("Screen: StartupView");
                Assert.DoesNotContain("PrivacyPolicyView", again.Output);
            }
        }
    }
}
