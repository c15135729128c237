// Part of the Mono.Android stand-in: the phone's settings (not an Android API).
using System;
using System.Reflection;

namespace PhoneStandIn
{
    /// <summary>What the phone runs and where it keeps its data.</summary>
    public sealed class PhoneOptions
    {
        /// <summary>The app's Resources folder first, then the libraries' ones.</summary>
        public string[] ResourceDirectories;

        public string ManifestPath;

        /// <summary>The app's Resource class first, then the libraries' ones.</summary>
        public Type[] ResourceClasses;

        /// <summary>Where the manifest's component types are looked up.</summary>
        public Assembly[] AppAssemblies;

        /// <summary>The phone's storage: settings, sms.db, external files, logcat, recorded intents.</summary>
        public string DataFolder;

        public int BluetoothPort;

        public string OwnNumber;

        public string Manufacturer;

        public bool HasBluetoothAdapter = true;
    }
}
