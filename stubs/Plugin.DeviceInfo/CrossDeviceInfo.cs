// Stand-in for the Plugin.DeviceInfo package (not served here): only the members LandeTec calls.
using System;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfoValues Current { get; } = new DeviceInfoValues();
    }

    /// <summary>What the device says about itself: the host's values, which the host may set.</summary>
    public class DeviceInfoValues
    {
        public Platform Platform { get; set; } = Platform.Android;

        public string Model { get; set; } = Environment.MachineName;

        public string Version { get; set; } = Environment.OSVersion.VersionString;
    }
}

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Unknown,
        Android,
        iOS
    }
}
