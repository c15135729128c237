// The phone: boots the Android device stand-in (stubs/Mono.Android) with the Beam agent app, prints the
// screen whenever it changes and reads the user's actions from stdin. It is the device's part only; from
// the launch on, the app's own code runs.
using System;
using System.IO;
using System.Threading;
using Android.Content;
using PhoneStandIn;
using Refractored.Xam.Settings;

namespace Phone
{
    public static class Program
    {
        private static readonly object PrintLock = new object();
        private static Timer _printTimer;
        private static string _lastScreen;

        private static int Main()
        {
            var dataFolder = Path.GetFullPath(Environment.GetEnvironmentVariable("PHONE_DATA") ?? "phone-data");
            Directory.CreateDirectory(dataFolder);
            CrossSettings.Folder = dataFolder;

            var options = CreateOptions(dataFolder);
            options.BluetoothPort = int.Parse(Environment.GetEnvironmentVariable("PHONE_BLUETOOTH_PORT") ?? "4700");
            options.OwnNumber = Environment.GetEnvironmentVariable("PHONE_NUMBER") ?? "+15550100";
            options.Manufacturer = Environment.GetEnvironmentVariable("PHONE_MANUFACTURER") ?? "generic";
            options.HasBluetoothAdapter = Environment.GetEnvironmentVariable("PHONE_BLUETOOTH_ADAPTER") != "none";

            Device.Changed += SchedulePrint;
            Device.Crashed += e => Print("Crash: " + e.GetType().Name + ": " + e.Message + Environment.NewLine);
            Device.Boot(options);
            Console.WriteLine("Phone booted: data " + dataFolder + ", Bluetooth port " + options.BluetoothPort);
            // PHONE_LAUNCH=none: the phone is on but the user has not opened the app (after a reboot or an update).
            if (Environment.GetEnvironmentVariable("PHONE_LAUNCH") != "none")
            {
                Device.LaunchMainActivity();
            }
            else
            {
                SchedulePrint();
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit")
                {
                    break;
                }

                if (line.Length > 0)
                {
                    Run(line);
                }
            }

            return 0;
        }

        /// <summary>The phone with the app installed from this program's folder: manifest, resources and assemblies.</summary>
        public static PhoneOptions CreateOptions(string dataFolder)
        {
            var appDirectory = AppContext.BaseDirectory;
            return new PhoneOptions
            {
                ManifestPath = Path.Combine(appDirectory, "Beam.Agent.Droid", "AndroidManifest.xml"),
                ResourceDirectories = new[]
                {
                    Path.Combine(appDirectory, "Beam.Agent.Droid", "Resources"),
                    Path.Combine(appDirectory, "Beam.Common.Droid", "Resources")
                },
                ResourceClasses = new[] { typeof(Beam.Agent.Droid.Resource), typeof(Beam.Common.Droid.Resource) },
                AppAssemblies = new[] { typeof(Beam.Agent.Droid.Setup).Assembly, typeof(Beam.Common.Droid.Resource).Assembly },
                DataFolder = dataFolder
            };
        }

        /// <summary>Carries out one user action.</summary>
        private static void Run(string line)
        {
            var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            bool done = true;
            switch (parts[0])
            {
                case "tap":
                    done = Device.Tap(argument);
                    break;
                case "type":
                    var target = argument.Split(' ', 2);
                    done = Device.Type(target[0], target.Length > 1 ? target[1] : string.Empty);
                    break;
                case "back":
                    Device.Back();
                    break;
                case "allow":
                case "deny":
                    done = Device.Answer(parts[0] == "allow");
                    break;
                case "sms":
                    var message = argument.Split(' ', 2);
                    Radio.ReceiveSms(message[0], message.Length > 1 ? message[1] : string.Empty);
                    break;
                case "mms":
                    var mms = argument.Split(' ', 2);
                    Radio.ReceiveMms(mms[0], mms.Length > 1 ? mms[1] : string.Empty);
                    break;
                case "bluetooth":
                    BluetoothRadio.SetEnabled(argument == "on");
                    break;
                case "boot":
                    Device.SendBroadcast(new Intent(Intent.ActionBootCompleted));
                    break;
                case "update":
                    Device.SendBroadcast(new Intent(Intent.ActionMyPackageReplaced));
                    break;
                case "launch":
                    Device.LaunchMainActivity();
                    break;
                case "swipe":
                    Device.RemoveTask();
                    break;
                case "clock":
                    Device.AdvanceClock(TimeSpan.FromSeconds(double.Parse(argument)));
                    break;
                case "screen":
                    Print(Device.DescribeScreen());
                    return;
                default:
                    done = false;
                    break;
            }

            if (!done)
            {
                Print("Not done: " + line + Environment.NewLine);
            }
        }

        /// <summary>Prints the screen once the burst of changes that triggered it is over.</summary>
        private static void SchedulePrint()
        {
            lock (PrintLock)
            {
                _printTimer ??= new Timer(_ => PrintIfChanged());
                _printTimer.Change(150, Timeout.Infinite);
            }
        }

        private static void PrintIfChanged()
        {
            var screen = Device.DescribeScreen();
            lock (PrintLock)
            {
                if (screen == _lastScreen)
                {
                    return;
                }

                _lastScreen = screen;
            }

            Print(screen);
        }

        private static void Print(string text)
        {
            lock (PrintLock)
            {
                Console.Write("----" + Environment.NewLine + text);
                Console.Out.Flush();
            }
        }
    }
}
