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

                var dataFolder = Path.Combine(Path.GetTempPath(), "beam-phone-" + Guid.NewGuid().ToString("N"));
                CrossSettings.Folder = dataFolder;
                var options = global::Phone.Program.CreateOptions(dataFolder);
                options.BluetoothPort = PhoneProcess.FreePort();
                options.OwnNumber = PhoneProcess.OwnNumber;
                options.Manufacturer = "generic";
                Device.Boot(options);
                return Device.Options;
            }
        }
    }
}
