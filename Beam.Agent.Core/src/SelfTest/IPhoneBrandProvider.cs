using System.Collections.Generic;

namespace Beam.Agent.Core.SelfTest
{
    public interface IPhoneBrandProvider
    {
        /// <summary>
        /// Brand identifier defined by the device manufacturer
        /// </summary>
        string BrandName { get; }

        /// <summary>
        /// Model identifier defined by the device manufacturer
        /// </summary>
        string Model { get; }

        /// <summary>
        /// Operating system API level
        /// </summary>
        int AndroidSdkVersion { get; }

        List<string> GetInstalledPackages();
    }
}
