// Stand-in for the Plugin.Connectivity package (not served here): only the members LandeTec calls.
namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityState Current { get; } = new ConnectivityState();
    }

    /// <summary>The device's network state. The host flips <see cref="IsConnected"/> to take the device off line.</summary>
    public class ConnectivityState
    {
        private volatile bool _isConnected = true;

        public bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; }
        }
    }
}
