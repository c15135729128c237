/*
 * Reports device facts for the self-test: manufacturer, model and API level from Build, plus the
 * package names of installed applications from the application context's package manager.
 */
using System.Collections.Generic;
using System.Linq;
using Beam.Agent.Core.SelfTest;
using Android.OS;
using static Android.App.Application;
using Application = Android.App.Application;

namespace Beam.Agent.Droid.SelfTest
{
    public class PhoneBrandProvider : IPhoneBrandProvider
    {
        public PhoneBrandProvider()
        {

        }

        public string BrandName => Build.Manufacturer;

        public string Model => Build.Model;

        public int AndroidSdkVersion => (int)Build.VERSION.SdkInt;

        public List<string> GetInstalledPackages()
        {
            var pm = Context.PackageManager; 
            // Flags of 0 ask for basic application info only; just the package names are kept.
            var packs = pm.GetInstalledApplications(0);
            return packs.Select(a => a.PackageName).ToList();
        }
    }
}
