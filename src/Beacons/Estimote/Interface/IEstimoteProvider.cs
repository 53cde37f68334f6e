namespace LandeTec.Beacons.Estimote.Interface
{
    /// <summary>
    /// The device's beacon scanner.
    /// </summary>
    public interface IEstimoteProvider
    {
    }
}
