using Xunit;

namespace Beam.Tests.Phone
{
    /// <summary>The app's start on the phone: first launch, the startup screen with the service, a second launch.</summary>
    public class StartTests
    {
        [Fact]
        public void FirstLaunchShowsThePolicyThenStartupWithTheServiceListeningAndASecondLaunchSkipsThePolicy()
        {
            string dataFolder;
            using (var phone = PhoneProcess.Start())
            {
                dataFolder = phone.DataFolder;
                phone.AcceptPolicy();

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
