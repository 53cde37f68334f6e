// Stand-in for the XLabs.Forms package (not served here): only the members LandeTec calls.
namespace XLabs
{
    /// <summary>Event arguments carrying one value.</summary>
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
