namespace LandeTec.Beacons.Estimote.Interface
{
    /// <summary>
    /// The device's beacon scanner; it reports the beacons in range to the handler given at setup.
    /// </summary>
    public interface IEstimoteProvider
    {
        void Setup(BeaconManagement.BeaconUpdateHandler beaconsUpdated);
        void StartScanning();
        void StopScanning();
    }
}
