namespace Beam.Agent.Core.Utils
{
    public interface ISystemInfo
    {
        string OsBuildVersion { get; }

        string OsVersion { get; }

        string DeviceManufacturer { get; }

        string DeviceModel { get; }

        string AppPackageName { get; }

        string AppVersionCode { get; }

        string AppBuildVersion { get; }
    }
}
