using System.Net.Sockets;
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
                phone.WaitFor("Dialog (permission)");
                phone.Send("allow");
                phone.WaitFor("Screen: PrivacyPolicyView");
                phone.Send("tap Accept");

                var screen = phone.WaitFor("Screen: StartupView");
                Assert.Contains("Device name: Phone", screen);
                Assert.Contains("PrivacyPolicyConfirmed_key=True", phone.ReadData("settings.txt"));
                Assert.Contains("Notification #11111", phone.WaitFor("Notification #11111"));
                using var client = new TcpClient();
                client.Connect("127.0.0.1", phone.Port);
            }

            using (var again = PhoneProcess.Start(dataFolder))
            {
                again.WaitFor("Screen: StartupView");
                Assert.DoesNotContain("PrivacyPolicyView", again.Output);
            }
        }
    }
}
