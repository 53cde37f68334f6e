/*
 * Wraps a platform beacon provider, obtained from the Xamarin.Forms DependencyService, and passes
 * its beacon lists on through one static event. LaunchBeaconMonitoring first registers
 * BeaconsUpdated as the provider's callback and then starts scanning. StopBeaconMonitoring only
 * stops scanning. Each list the provider hands to the callback reaches every subscriber of
 * BeaconsUpdatedHandler.
 */
using System;
using System.Collections.Generic;
using LandeTec.Beacons.Estimote.Interface;
using LandeTec.Models.Transfer;
using Xamarin.Forms;

namespace LandeTec.Beacons.Estimote
{
    public static class BeaconManagement
    {
        /// <summary>
        /// Resolved once, when the class is first used, and shared by every call below.
        /// </summary>
        private static readonly IEstimoteProvider EstimoteProvider = DependencyService.Get<IEstimoteProvider>();

        public static event EventHandler<List<EstimoteBeacon>> BeaconsUpdatedHandler;

        public delegate void BeaconUpdateHandler(List<EstimoteBeacon> beacons);

        private static void SetupBeaconManagement()
        {
            EstimoteProvider.Setup(BeaconsUpdated);
        }

        private static void StartBeaconScanning()
        {
            EstimoteProvider.StartScanning();
        }

        private static void StopBeaconScanning()
        {
            EstimoteProvider.StopScanning();
        }

        private static void BeaconsUpdated(List<EstimoteBeacon> beacons)
        {
            // Subscribers get a fresh object as sender, not null; with no subscribers the list is
            // dropped.
            BeaconsUpdatedHandler?.Invoke(new object(), beacons);
        }

        public static void LaunchBeaconMonitoring()
        {
            SetupBeaconManagement();
            StartBeaconScanning();
        }

        public static void StopBeaconMonitoring()
        {
            StopBeaconScanning();
        }
    }
}
