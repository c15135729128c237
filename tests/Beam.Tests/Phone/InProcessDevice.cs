using System;
using System.IO;
using PhoneStandIn;
using Refractored.Xam.Settings;

namespace Beam.Tests.Phone
{
    /// <summary>
    /// The device stand-in booted inside the test process, once for all test classes that need
    /// Application.Context (resources, manifest), with the app's files from the test output folder
    /// and its own data folder and port, so it never meets the phones of <see cref="PhoneProcess"/>.
    /// The app itself is not launched.
    /// </summary>
    public static class InProcessDevice
    {
        private static readonly object BootLock = new object();

        /// <summary>Boots the device unless this process already did; returns its options.</summary>
        public static PhoneOptions Boot()
        {
            lock (BootLock)
            {
                if (Device.Options != null)
                {
                    return Device.Options;
                }

                var appDirectory = AppContext.BaseDirectory;
                var dataFolder = Path.Combine(Path.GetTempPath(), "beam-phone-" + Guid.NewGuid().ToString("N"));
                CrossSettings.Folder = dataFolder;
                Device.Boot(new PhoneOptions
                {
                    ManifestPath = Path.Combine(appDirectory, "Beam.Agent.Droid", "AndroidManifest.xml"),
                    ResourceDirectories = new[]
                    {
                        Path.Combine(appDirectory, "Beam.Agent.Droid", "Resources"),
                        Path.Combine(appDirectory, "Beam.Common.Droid", "Resources")
                    },
                    ResourceClasses = new[] { typeof(Beam.Agent.Droid.Resource), typeof(Beam.Common.Droid.Resource) },
                    AppAssemblies = new[] { typeof(Beam.Agent.Droid.Setup).Assembly, typeof(Beam.Common.Droid.Resource).Assembly },
                    DataFolder = dataFolder,
                    BluetoothPort = PhoneProcess.FreePort(),
                    OwnNumber = PhoneProcess.OwnNumber,
                    Manufacturer = "generic"
                });
                return Device.Options;
            }
        }
    }
}
