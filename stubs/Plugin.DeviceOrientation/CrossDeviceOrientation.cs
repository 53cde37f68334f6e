// Stand-in for the Plugin.DeviceOrientation package (not served here): only the members LandeTec calls.
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation
{
    public static class CrossDeviceOrientation
    {
        public static DeviceOrientationLock Current { get; } = new DeviceOrientationLock();
    }

    /// <summary>The device's orientation lock.</summary>
    public class DeviceOrientationLock
    {
        /// <summary>The orientation the app locked the screen to; Undefined while unlocked.</summary>
        public DeviceOrientations LockedOrientation { get; private set; } = DeviceOrientations.Undefined;

        public void LockOrientation(DeviceOrientations orientation)
        {
            LockedOrientation = orientation;
        }
    }
}

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait
    }
}
