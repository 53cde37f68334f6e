// Stand-in for the services the app's Android head registers with DependencyService
// (the head's own implementations need Mono.Android).
using System.Globalization;
using LandeTec.Interfaces;
using Xamarin.Forms;

namespace LandeTec.Host
{
    public static class DeviceServices
    {
        public static void Register()
        {
            DependencyService.Register<IApplicationVersion, ApplicationVersion>();
            DependencyService.Register<Ilocalize, Localize>();
            // IEstimoteProvider (src/Beacons/Estimote, read by BeaconManagement): the device stand-in
            // is registered here once that interface has its members.
        }
    }

    /// <summary>The framework's version in digits and dots: the app assembly's version.</summary>
    public sealed class ApplicationVersion : IApplicationVersion
    {
        public string GetVersion()
        {
            return typeof(GarnelorXamarinApplication).Assembly.GetName().Version.ToString();
        }
    }

    /// <summary>The device's culture: the process's current culture.</summary>
    public sealed class Localize : Ilocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            return CultureInfo.CurrentCulture;
        }
    }
}
