// Stand-in for the services the app's Android head registers with DependencyService
// (the head's own implementations need Mono.Android).
using System.Collections.Generic;
using System.Globalization;
using LandeTec.Beacons.Estimote;
using LandeTec.Beacons.Estimote.Interface;
using LandeTec.Interfaces;
using LandeTec.Models.Transfer;
using Xamarin.Forms;

namespace LandeTec.Host
{
    public static class DeviceServices
    {
        public static readonly DeviceBeaconScanner BeaconScanner = new DeviceBeaconScanner();

        public static void Register()
        {
            DependencyService.Register<IApplicationVersion, ApplicationVersion>();
            DependencyService.Register<Ilocalize, Localize>();
            // The beacon scanner (read once by BeaconManagement): it reports what the screen's beacon command gives it.
            DependencyService.RegisterSingleton<IEstimoteProvider>(BeaconScanner);
        }
    }

    /// <summary>The device's beacon scanner: while scanning, the beacons it is given are reported to the app.</summary>
    public sealed class DeviceBeaconScanner : IEstimoteProvider
    {
        private BeaconManagement.BeaconUpdateHandler _handler;

        public bool IsScanning { get; private set; }

        public void Setup(BeaconManagement.BeaconUpdateHandler beaconsUpdated)
        {
            _handler = beaconsUpdated;
        }

        public void StartScanning()
        {
            IsScanning = true;
        }

        public void StopScanning()
        {
            IsScanning = false;
        }

        /// <summary>The beacons now in range.</summary>
        public void Report(List<EstimoteBeacon> beacons)
        {
            if (IsScanning)
                _handler?.Invoke(beacons);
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
